using BriteLio.Transport.Models.Printing;

namespace BriteLio.Config.Data.Backend.Service;

/// <summary>
/// Reads the stored printer configuration.
/// </summary>
public interface IInternalPrinterBackend
{
    PrinterConfig LoadData();
}
