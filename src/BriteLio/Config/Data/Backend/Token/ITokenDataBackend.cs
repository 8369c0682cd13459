/*
 * Narrows IInternalDataBackend to TokenConfig, adding no members of its own.
 */
using BriteLio.Transport.Models.Authentication;

namespace BriteLio.Config.Data.Backend.Token;

public interface ITokenDataBackend : IInternalDataBackend<TokenConfig>
{
}
