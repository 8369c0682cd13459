/*
 * Narrows IExternalDataBackend to ProxyConfig, adding no members of its own.
 */
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Backend.Proxy;

public interface IExternalProxyDataBackend : IExternalDataBackend<ProxyConfig>
{
}
