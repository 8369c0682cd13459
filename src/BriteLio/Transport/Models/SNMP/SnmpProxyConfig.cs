namespace BriteLio.Transport.Models.SNMP;

public class SnmpProxyConfig : ModelBase
{
    public bool IsEnabled { get; set; }
    /// <summary>Whether an agent version is on (read only; the proxy needs the agent).</summary>
    public bool IsAgentEnabled { get; set; }
}
