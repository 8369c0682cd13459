/*
 * Saves the agent's v1/v2c and v3 settings together in one change through the agent manager's
 * Action. A null section in the input falls back to the stored one, so the whole combination is
 * checked by SnmpSettingsRules before any of the four fields is written.
 */
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Commands.SNMP;

/// <summary>
/// Stores both agent versions at once, writes the agent's configuration and restarts it.
/// </summary>
public class SnmpAgentSaveCommand : CommandBase
{
    private readonly ISnmpAgentManager _manager;
    private readonly SnmpAgentConfig _config;

    public SnmpAgentSaveCommand(ISnmpAgentManager manager, SnmpAgentConfig config)
    {
        _manager = manager;
        _config = config;
    }

    public override Task Execute()
    {
        _manager.Action(action =>
        {
            // A null section keeps the stored one. For example, a request that carries only v3
            // settings leaves V1Config as stored, and the check then sees that stored community.
            var v1 = _config.V1Config ?? action.Data.V1Config;
            var v3 = _config.V3Config ?? action.Data.V3Config;
            // A throw here happens inside the change, before any field of the stored model is
            // assigned.
            SnmpSettingsRules.Check(_config.V1Enabled, v1, _config.V3Enabled, v3);
            action.Data.V1Enabled = _config.V1Enabled;
            action.Data.V1Config = v1;
            action.Data.V3Enabled = _config.V3Enabled;
            action.Data.V3Config = v3;
        });
        return Task.CompletedTask;
    }
}
