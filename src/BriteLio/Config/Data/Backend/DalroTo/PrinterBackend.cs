using BriteLio.Config.Data.Backend.Service;
using BriteLio.Transport.Models.Printing;

namespace BriteLio.Config.Data.Backend.DalroTo;

/// <summary>
/// The printer part of the stored service configuration.
/// </summary>
public class PrinterBackend : IInternalPrinterBackend
{
    /// <summary>Taken by everything that reads or changes the printers or the discovery list.</summary>
    public static readonly object PrinterLock = new object();

    private readonly IInternServiceDataBackend _serviceBackend;

    public PrinterBackend(IInternServiceDataBackend serviceBackend)
    {
        _serviceBackend = serviceBackend;
    }

    public PrinterConfig LoadData()
    {
        return _serviceBackend.LoadData().PrinterConfig;
    }
}
