using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Manager.Interfaces;

/// <summary>
/// The hub's SNMP agent settings; a change applied to the runtime rewrites the agent's
/// configuration and restarts it.
/// </summary>
public interface ISnmpAgentManager : IDataManager<SnmpAgentConfig>
{
}
