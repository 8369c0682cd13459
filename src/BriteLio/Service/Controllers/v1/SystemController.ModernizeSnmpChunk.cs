/*
 * Flattens an SNMP settings object in place. In each of the V1Config and V3Config sections, the
 * fields of the first entry in its list are lifted onto the section itself, the list key is
 * deleted, and the same object is returned.
 */
namespace BriteLio.Service.Controllers.v1
{
    public partial class SystemController : BaseApiController
    {
        private static dynamic ModernizeSnmpChunk(dynamic snmpConfig)
        {
            // A null input skips all work and is returned as null.
            if (snmpConfig != null)
            {
                if (ContainsKeyAndIsNotNull(snmpConfig, "V1Config") &&
                    snmpConfig.V1Config.ContainsKey("CommunityStrings"))
                {
                    if (snmpConfig.V1Config.CommunityStrings != null && snmpConfig.V1Config.CommunityStrings.HasValues)
                    {
                        // Only the first entry is read, so with two community strings the second
                        // is lost once the list is removed; a lifted field overwrites any
                        // same-named field already on V1Config.
                        foreach (var prop in snmpConfig.V1Config.CommunityStrings[0].Properties())
                        {
                            snmpConfig.V1Config[prop.Name] = prop.Value;
                        }
                    }

                    // The list is removed even when it is null or empty, so a section whose list is
                    // present but holds nothing still ends up without the key.
                    snmpConfig.V1Config.Remove("CommunityStrings");
                }

                if (ContainsKeyAndIsNotNull(snmpConfig, "V3Config") &&
                    snmpConfig.V3Config.ContainsKey("Configurations"))
                {
                    if (snmpConfig.V3Config.Configurations != null && snmpConfig.V3Config.Configurations.HasValues)
                    {
                        // Same lifting as for V1, using the Configurations entries.
                        foreach (var prop in snmpConfig.V3Config.Configurations[0].Properties())
                        {
                            snmpConfig.V3Config[prop.Name] = prop.Value;
                        }
                    }

                    snmpConfig.V3Config.Remove("Configurations");
                }
            }

            return snmpConfig;
        }
    }
}
