using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.SNMP.V1;

namespace BriteLio.Config.Data.Commands.SNMP;

/// <summary>
/// Stores the agent's v1/v2c settings, writes the agent's configuration and restarts it.
/// </summary>
public class SnmpV1V2cSaveCommand : CommandBase
{
    private readonly SnmpV1SaveModel _input;

    public SnmpV1V2cSaveCommand(SnmpV1SaveModel input)
    {
        _input = input;
    }

    public override Task Execute()
    {
        _input.manager.Action(action =>
        {
            var config = _input.input ?? action.Data.V1Config;
            SnmpSettingsRules.Check(_input.enabled, config, false, null);
            action.Data.V1Enabled = _input.enabled;
            action.Data.V1Config = config;
        });
        return Task.CompletedTask;
    }

    public class SnmpV1SaveModel
    {
        public ISnmpAgentManager manager { get; set; }
        public bool enabled { get; set; }
        public SnmpV1Config input { get; set; }
        /// <summary>Set by the controller; nothing here depends on it.</summary>
        public bool uninitialized { get; set; }
    }
}
