namespace BriteLio.Transport.Models.DiscoverPrinter;

/// <summary>
/// Discovery switch, list filter, automatic adding settings and the printers found so far.
/// </summary>
public class DiscoverConfig : ModelBase
{
    public bool IsActive { get; set; } = true;
    public DiscoverFilter Filter { get; set; } = new DiscoverFilter();
    public AutoAddServiceSettings AutoAddServiceSettings { get; set; } = new AutoAddServiceSettings();
    public IEnumerable<DiscoveredPrinter> Printers { get; set; } = new List<DiscoveredPrinter>();
    public int HiddenCount { get; set; }
}
