using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Commands.SNMP;

/// <summary>
/// Stores the proxy switch and applies it to the device's agent.
/// </summary>
public class SnmpProxySaveCommand : CommandBase
{
    private readonly ISnmpManagerManager _manager;
    private readonly SnmpProxyConfig _proxy;

    public SnmpProxySaveCommand(ISnmpManagerManager manager, SnmpProxyConfig proxy)
    {
        _manager = manager;
        _proxy = proxy;
    }

    public override Task Execute()
    {
        _manager.Action(action => { action.Data.ProxyEnabled = _proxy.IsEnabled; });
        return Task.CompletedTask;
    }
}
