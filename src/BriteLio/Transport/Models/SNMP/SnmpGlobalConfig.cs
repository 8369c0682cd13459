namespace BriteLio.Transport.Models.SNMP;

/// <summary>
/// The defaults the hub uses to query printers, and the proxy switch of the hub's agent.
/// </summary>
public class SnmpGlobalConfig : PrinterSnmpConfig
{
    public bool ProxyEnabled { get; set; }
}
