using BriteLio.Transport.Models.Mup;

namespace BriteLio.Config.Data.Backend.Mup;

/// <summary>
/// The printer drivers installed on the device.
/// </summary>
public interface IMupDriverBackend
{
    IEnumerable<MupDriverMapping> LoadData();
    IEnumerable<MupDriverItem> GetPrinterToDriverMapping(MupDriverMapping[] mapping, string[] searchList, bool forceDriverFilter);
}
