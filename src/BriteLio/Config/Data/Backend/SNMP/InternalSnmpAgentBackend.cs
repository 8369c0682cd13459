/*
 * Binds JsonInternBackend to SnmpAgentConfig under snmpagent.json; ExternalSnmpManagerBackend
 * loads it to re-render the agent file.
 */
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Backend.SNMP;

public class InternalSnmpAgentBackend : JsonInternBackend<SnmpAgentConfig>, IInternalSnmpAgentBackend
{
    public InternalSnmpAgentBackend(ISettings settings) : base(settings, "snmpagent.json")
    {
    }
}
