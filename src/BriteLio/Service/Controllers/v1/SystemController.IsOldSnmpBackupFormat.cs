/*
 * Parses a JSON backup and reports whether any section uses the old SNMP layout, returning true at
 * the first match: a top-level "Findpritner" key, SnmpAgent, SnmpManager, then each printer's
 * SnmpConfig.
 */
using Newtonsoft.Json.Linq;
namespace BriteLio.Service.Controllers.v1
{
    public partial class SystemController : BaseApiController
    {
        private static bool IsOldSNMPBackupFormat(string jsonInput)
        {
            // JObject.Parse throws on malformed JSON or a non-object root.
            dynamic jObj = JObject.Parse(jsonInput);
            if (jObj.ContainsKey("Findpritner"))
                return true;
            if (jObj.ContainsKey("SnmpAgent") && IsOldSnmpChunk(jObj.SnmpAgent))
                return true;
            if (jObj.ContainsKey("SnmpManager") && IsOldSnmpChunk(jObj.SnmpManager))
                return true;
            // Checking the type first means the loop only runs over an array.
            if (ContainsKeyAndIsNotNull(jObj, "Printer") && ContainsKeyAndIsNotNull(jObj.Printer, "Printers")
                && jObj.Printer.Printers.Type == JTokenType.Array)
            {
                foreach (var printer in jObj.Printer.Printers)
                {
                    if (printer.ContainsKey("SnmpConfig") && IsOldSnmpChunk(printer.SnmpConfig))
                        return true;
                }
            }
            // No section matched.
            return false;
        }
    }
}
