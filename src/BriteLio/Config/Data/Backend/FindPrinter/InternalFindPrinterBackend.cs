/*
 * Keeps the printer discovery settings as findprinter.json in the data folder, using the shared
 * JSON file backend.
 */
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.DiscoverPrinter;

namespace BriteLio.Config.Data.Backend.FindPrinter;

public class InternalFindPrinterBackend : JsonInternBackend<DiscoverConfig>, IInternFindPrinterBackend
{
    public InternalFindPrinterBackend(ISettings settings) : base(settings, "findprinter.json")
    {
    }
}
