using BriteLio.Transport.Models.SNMP.V1;
using BriteLio.Transport.Models.SNMP.V3;

namespace BriteLio.Config.Data.Commands.SNMP;

/// <summary>
/// What an enabled SNMP version needs before it is stored: a community for v1/v2c, a user for v3,
/// and passwords of at least 8 characters (net-snmp's minimum).
/// </summary>
public static class SnmpSettingsRules
{
    public static void Check(bool v1Enabled, SnmpV1Config v1, bool v3Enabled, SnmpV3Config v3)
    {
        if (v1Enabled && string.IsNullOrEmpty(v1?.Community))
            throw new CommandException("ERROR_SNMP_COMMUNITY_REQUIRED");
        if (!v3Enabled)
            return;
        if (string.IsNullOrEmpty(v3?.UserName))
            throw new CommandException("ERROR_SNMP_USER_REQUIRED");
        if (v3.AuthPassword?.Length is > 0 and < 8 || v3.PrivPassword?.Length is > 0 and < 8)
            throw new CommandException("ERROR_SNMP_PASSWORD_LENGTH");
    }
}
