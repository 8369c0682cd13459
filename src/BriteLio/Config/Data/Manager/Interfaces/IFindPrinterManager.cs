using BriteLio.Transport.Models.DiscoverPrinter;

namespace BriteLio.Config.Data.Manager.Interfaces;

public interface IFindPrinterManager : IDataManager<DiscoverConfig>
{
    /// <summary>Runs discovery now and merges what it sees into the stored list.</summary>
    DiscoverConfig PrinterBroadCast();
}
