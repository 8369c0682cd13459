
/*
 * Reports whether a dynamic SNMP config has V1Config with CommunityStrings or V3Config with
 * Configurations.
 */
namespace BriteLio.Service.Controllers.v1
{
    public partial class SystemController : BaseApiController
    {
        private static bool IsOldSnmpChunk(dynamic snmpConfig)
        {
            // A null config gives false, and because && binds tighter than ||, a match in either
            // version is enough.
            return snmpConfig != null && (ContainsKeyAndIsNotNull(snmpConfig, "V1Config") && snmpConfig.V1Config.ContainsKey("CommunityStrings") || ContainsKeyAndIsNotNull(snmpConfig, "V3Config") && snmpConfig.V3Config.ContainsKey("Configurations"));
        }
    }
}
