using BriteLio.Transport.Models.SNMP.V1;
using BriteLio.Transport.Models.SNMP.V3;

namespace BriteLio.Transport.Models.SNMP;

/// <summary>
/// The hub's own SNMP agent: which versions answer and with which credentials.
/// </summary>
public class SnmpAgentConfig : ModelBase
{
    public bool V1Enabled { get; set; }
    public SnmpV1Config V1Config { get; set; } = new SnmpV1Config();
    public bool V3Enabled { get; set; }
    public SnmpV3Config V3Config { get; set; } = new SnmpV3Config();
    public int RevisionHash { get; set; }
}
