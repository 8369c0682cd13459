namespace BriteLio.Transport.Models.DiscoverPrinter;

public class AutoAddServiceSettings : ModelBase
{
    public bool IsActive { get; set; }
    /// <summary>Only printers whose name or model contains this are added; empty adds every one.</summary>
    public string Search { get; set; }
}
