using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Backend.SNMP;

/// <summary>
/// Writes the device agent's configuration file and restarts the agent (stops it when no
/// version is on).
/// </summary>
public interface IExternalSnmpAgentBackend : IExternalDataBackend<SnmpAgentConfig>
{
    void Apply(SnmpAgentConfig agent, bool proxyEnabled);
}
