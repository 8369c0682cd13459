using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Commands.SNMP;

/// <summary>
/// Stores the defaults the hub queries printers with. The proxy switch is kept: it has its own
/// command.
/// </summary>
public class SnmpManagerDefaultSaveCommand : CommandBase
{
    private readonly ISnmpManagerManager _manager;
    private readonly SnmpGlobalConfig _config;

    public SnmpManagerDefaultSaveCommand(ISnmpManagerManager manager, SnmpGlobalConfig config)
    {
        _manager = manager;
        _config = config;
    }

    public override Task Execute()
    {
        SnmpSettingsRules.Check(_config.V1Enabled, _config.V1Config, _config.V3Enabled, _config.V3Config);
        _manager.Action(action =>
        {
            _config.ProxyEnabled = action.Data.ProxyEnabled;
            action.Data = _config;
        }, false);
        return Task.CompletedTask;
    }
}
