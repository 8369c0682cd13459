using System.ComponentModel.DataAnnotations;

namespace BriteLio.Transport.Models.SNMP.V1;

/// <summary>SNMP v1/v2c: the community string.</summary>
public class SnmpV1Config : ModelBase
{
    /// <summary>Printable ASCII without blanks: it is written into the agent's configuration.</summary>
    [RegularExpression(V3.SnmpV3Config.TokenPattern, ErrorMessage = "ERROR_SNMP_INVALID_STRING")]
    public string Community { get; set; } = "public";
    public bool WriteRight { get; set; }
}
