/*
 * Serves the SNMP agent settings through DataManagerBase and gives it the internal and external
 * SNMP agent backends.
 */
using BriteLio.Config.Data.Backend.SNMP;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Manager;

public class SnmpAgentManager : DataManagerBase<SnmpAgentConfig>, ISnmpAgentManager
{
    public SnmpAgentManager(IInternalSnmpAgentBackend intern, IExternalSnmpAgentBackend externBackend)
        : base(intern, externBackend)
    {
    }
}
