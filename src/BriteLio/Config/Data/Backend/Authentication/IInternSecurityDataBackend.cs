using BriteLio.Transport.Models.Authentication;

namespace BriteLio.Config.Data.Backend.Authentication;

public interface IInternSecurityDataBackend : IInternalDataBackend<SecurityConfig>
{
}
