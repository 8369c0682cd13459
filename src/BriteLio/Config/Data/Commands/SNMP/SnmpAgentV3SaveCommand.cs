using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.SNMP.V3;

namespace BriteLio.Config.Data.Commands.SNMP;

/// <summary>
/// Stores the agent's v3 settings, writes the agent's configuration and restarts it.
/// </summary>
public class SnmpAgentV3SaveCommand : CommandBase
{
    private readonly SnmpAgentV3SaveModel _input;

    public SnmpAgentV3SaveCommand(SnmpAgentV3SaveModel input)
    {
        _input = input;
    }

    public override Task Execute()
    {
        _input.manager.Action(action =>
        {
            var config = _input.input ?? action.Data.V3Config;
            SnmpSettingsRules.Check(false, null, _input.enabled, config);
            action.Data.V3Enabled = _input.enabled;
            action.Data.V3Config = config;
        });
        return Task.CompletedTask;
    }

    public class SnmpAgentV3SaveModel
    {
        public ISnmpAgentManager manager { get; set; }
        public bool enabled { get; set; }
        public SnmpV3Config input { get; set; }
        /// <summary>Set by the controller; nothing here depends on it.</summary>
        public bool uninitialized { get; set; }
    }
}
