/*
 * Serves the proxy settings through DataManagerBase and gives it both an internal and an external
 * proxy backend.
 */
using BriteLio.Config.Data.Backend.Proxy;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Manager;

public class ProxyDataManager : DataManagerBase<ProxyConfig>, IProxyDataManager
{
    public ProxyDataManager(IInternalProxyDataBackend intern, IExternalProxyDataBackend external) : base(intern, external) { }
}
