using System.ComponentModel.DataAnnotations;

namespace BriteLio.Transport.Models.SNMP.V3;

/// <summary>
/// SNMP v3 user. The security level follows the passwords: none, authentication only, or
/// authentication and privacy.
/// </summary>
public class SnmpV3Config : ModelBase
{
    /// <summary>Printable ASCII without blanks: these values are written into the agent's configuration.</summary>
    public const string TokenPattern = "^[!-~]*$";
    private const string Invalid = "ERROR_SNMP_INVALID_STRING";

    [RegularExpression(TokenPattern, ErrorMessage = Invalid)]
    public string UserName { get; set; }
    [RegularExpression("^(MD5|SHA)$", ErrorMessage = Invalid)]
    public string AuthProtocol { get; set; } = "SHA";
    [RegularExpression(TokenPattern, ErrorMessage = Invalid)]
    public string AuthPassword { get; set; }
    [RegularExpression("^(DES|AES)$", ErrorMessage = Invalid)]
    public string PrivProtocol { get; set; } = "AES";
    [RegularExpression(TokenPattern, ErrorMessage = Invalid)]
    public string PrivPassword { get; set; }
    public bool WriteRight { get; set; }
}
