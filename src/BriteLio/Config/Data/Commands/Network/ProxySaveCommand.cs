using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Commands.Network;

/// <summary>
/// Stores the proxy and applies it to the device; it takes effect at the next start.
/// </summary>
public class ProxySaveCommand : CommandBase
{
    private readonly IProxyDataManager _manager;
    private readonly ProxyConfig _data;

    public ProxySaveCommand(IProxyDataManager manager, ProxyConfig data)
    {
        _manager = manager;
        _data = data;
    }

    public override Task Execute()
    {
        _manager.Action(change => change.Data = _data, true);
        return Task.CompletedTask;
    }
}
