using BriteLio.Transport.Models.SNMP.V1;
using BriteLio.Transport.Models.SNMP.V3;

namespace BriteLio.Transport.Models.SNMP;

/// <summary>
/// How the hub queries a printer over SNMP: v3 when V3Enabled, else v2c with the v1 community.
/// A printer without one is queried with the manager's defaults.
/// </summary>
public class PrinterSnmpConfig : ModelBase
{
    public bool V1Enabled { get; set; } = true;
    public SnmpV1Config V1Config { get; set; } = new SnmpV1Config();
    public bool V3Enabled { get; set; }
    public SnmpV3Config V3Config { get; set; } = new SnmpV3Config();
    public int Port { get; set; } = 161;
}
