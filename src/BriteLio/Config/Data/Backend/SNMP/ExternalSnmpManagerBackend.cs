/*
 * Saving the global SNMP settings re-renders the agent's file. The stored agent settings are
 * combined with the new proxy switch through the agent backend's Apply.
 */
using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Backend.SNMP;

public class ExternalSnmpManagerBackend : IExternalSnmpManagerBackend
{
    private readonly IExternalSnmpAgentBackend _agent;
    private readonly IInternalSnmpAgentBackend _agentSettings;

    public ExternalSnmpManagerBackend(IExternalSnmpAgentBackend agent, IInternalSnmpAgentBackend agentSettings)
    {
        _agent = agent;
        _agentSettings = agentSettings;
    }

    public void SaveData(SnmpGlobalConfig data)
    {
        _agent.Apply(_agentSettings.LoadData(), data.ProxyEnabled);
    }
}
