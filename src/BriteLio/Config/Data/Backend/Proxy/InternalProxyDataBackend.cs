/*
 * Binds JsonInternBackend to ProxyConfig under the file name proxy.json; loading and saving are
 * inherited.
 */
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Backend.Proxy;

public class InternalProxyDataBackend : JsonInternBackend<ProxyConfig>, IInternalProxyDataBackend
{
    public InternalProxyDataBackend(ISettings settings) : base(settings, "proxy.json") { }
}
