/*
 * Binds JsonInternBackend to TokenConfig under the file name token.json; loading and saving are
 * inherited.
 */
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Authentication;

namespace BriteLio.Config.Data.Backend.Token;

public class TokenDataBackend : JsonInternBackend<TokenConfig>, ITokenDataBackend
{
    public TokenDataBackend(ISettings settings) : base(settings, "token.json") { }
}
