/*
 * Deserializes the update server's JSON array into firmware entries; JSON that deserializes to
 * null, such as the literal null, throws JsonException.
 */
using BriteLio.Transport.Models.Maintenance;
using Newtonsoft.Json;

namespace BriteLio.Config.Data.Backend.Maintenance;

public class FirmwareVersionsInfoParser : IFirmwareVersionsInfoParser
{
    public IEnumerable<FirmwareVersionEntry> Parse(string json)
    {
        return JsonConvert.DeserializeObject<List<FirmwareVersionEntry>>(json)
            ?? throw new JsonException("The firmware versions list is empty.");
    }
}
