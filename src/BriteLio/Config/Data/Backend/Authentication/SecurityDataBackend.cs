using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Authentication;

namespace BriteLio.Config.Data.Backend.Authentication;

public class SecurityDataBackend : JsonInternBackend<SecurityConfig>, IInternSecurityDataBackend
{
    public SecurityDataBackend(ISettings settings) : base(settings, "security.json") { }
}
