/*
 * Types IDataManager for the proxy configuration and adds no members.
 */
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Manager.Interfaces;

public interface IProxyDataManager : IDataManager<ProxyConfig>
{
}
