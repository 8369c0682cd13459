using BriteLio.Transport.Models.DiscoverPrinter;

namespace BriteLio.Config.Data.Backend.FindPrinter;

/// <summary>
/// The printers the device's discovery currently sees.
/// </summary>
public interface IFindExternalPrinter
{
    DiscoverConfig LoadData();
}
