/*
 * Serves the token configuration through DataManagerBase, built on the token backend alone.
 */
using BriteLio.Config.Data.Backend.Token;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Authentication;

namespace BriteLio.Config.Data.Manager;

public class TokenDataManager : DataManagerBase<TokenConfig>, ITokenDataManager
{
    public TokenDataManager(ITokenDataBackend backend) : base(backend) { }
}
