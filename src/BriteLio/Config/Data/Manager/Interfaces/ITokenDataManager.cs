/*
 * Types IDataManager for the token configuration and adds no members.
 */
using BriteLio.Transport.Models.Authentication;

namespace BriteLio.Config.Data.Manager.Interfaces;

public interface ITokenDataManager : IDataManager<TokenConfig>
{
}
