using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BriteLio.Service.Controllers.v1
{
    public partial class SystemController : BaseApiController
    {
        /// <summary>
        /// Brings an old backup to today's form over the places IsOldSNMPBackupFormat inspects:
        /// each SNMP section keeps only the first entry of its legacy lists, and the misspelled
        /// discovery key becomes FindPrinter. Throws if the input is not a JSON object of that shape.
        /// </summary>
        private static string ModernizeOldSNMPBackupFormat(string jsonInput)
        {
            dynamic jObj = JObject.Parse(jsonInput);
            if (jObj.ContainsKey("Findpritner"))
            {
                if (!jObj.ContainsKey("FindPrinter"))
                    jObj.FindPrinter = jObj.Findpritner;
                jObj.Remove("Findpritner");
            }
            if (jObj.ContainsKey("SnmpAgent"))
                ModernizeSnmpChunk(jObj.SnmpAgent);
            if (jObj.ContainsKey("SnmpManager"))
                ModernizeSnmpChunk(jObj.SnmpManager);
            if (ContainsKeyAndIsNotNull(jObj, "Printer") && ContainsKeyAndIsNotNull(jObj.Printer, "Printers")
                && jObj.Printer.Printers.Type == JTokenType.Array)
            {
                foreach (var printer in jObj.Printer.Printers)
                {
                    if (printer.ContainsKey("SnmpConfig"))
                        ModernizeSnmpChunk(printer.SnmpConfig);
                }
            }
            return ((JObject)jObj).ToString(Formatting.None);
        }
    }
}
