using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Backend.Maintenance;

public interface IFirmwareVersionsInfoParser
{
    /// <summary>Reads the update server's versions list (a JSON array of entries); throws on anything else.</summary>
    IEnumerable<FirmwareVersionEntry> Parse(string json);
}
