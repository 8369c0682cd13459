using BriteLio.Config.Data.Backend.FindPrinter;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.DiscoverPrinter;

namespace BriteLio.Config.Data.Manager;

public class FindPrinterManager : DataManagerBase<DiscoverConfig>, IFindPrinterManager
{
    private readonly IFindExternalPrinter _discovery;

    public FindPrinterManager(IInternFindPrinterBackend internBackend, IFindExternalPrinter discovery) : base(internBackend)
    {
        _discovery = discovery;
    }

    /// <summary>
    /// Printers seen now update the stored entry with their IP (which keeps its Hide flag) or
    /// are appended; stored printers not seen now stay.
    /// </summary>
    public DiscoverConfig PrinterBroadCast()
    {
        var seen = _discovery.LoadData().Printers.ToList();
        return Action(action =>
        {
            var stored = action.Data.Printers?.ToList() ?? new List<DiscoveredPrinter>();
            foreach (var printer in seen)
            {
                var known = stored.FindIndex(p => p.IP == printer.IP);
                if (known < 0)
                {
                    stored.Add(printer);
                    continue;
                }
                printer.Hide = stored[known].Hide;
                stored[known] = printer;
            }
            action.Data.Printers = stored;
        }, false);
    }
}
