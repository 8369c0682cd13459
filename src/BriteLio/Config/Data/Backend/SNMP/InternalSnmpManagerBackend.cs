/*
 * Binds JsonInternBackend to SnmpGlobalConfig under snmpmanager.json; ExternalSnmpAgentBackend
 * loads its ProxyEnabled when saving.
 */
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Backend.SNMP;

public class InternalSnmpManagerBackend : JsonInternBackend<SnmpGlobalConfig>, IInternalSnmpManagerBackend
{
    public InternalSnmpManagerBackend(ISettings settings) : base(settings, "snmpmanager.json")
    {
    }
}
