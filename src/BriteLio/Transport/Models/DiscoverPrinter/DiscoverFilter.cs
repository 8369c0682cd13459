/*
 * Search, sort and paging values read by DiscoveredPrinterExtensions. By default they give the
 * first 40 printers sorted by name, ascending.
 */
namespace BriteLio.Transport.Models.DiscoverPrinter;

public class DiscoverFilter : ModelBase
{
    public string Search { get; set; }
    public int Count { get; set; } = 40;
    public int Index { get; set; }
    /// <summary>Name, IP, Model or HostName.</summary>
    public string SortBy { get; set; } = "Name";
    public bool Ascend { get; set; } = true;
    public bool ShowHidden { get; set; }
    public bool ForceBroadCast { get; set; }
}
