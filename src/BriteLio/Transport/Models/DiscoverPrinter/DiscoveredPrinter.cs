using System.ComponentModel.DataAnnotations;
using BriteLio.Transport.Models.Printing;

namespace BriteLio.Transport.Models.DiscoverPrinter;

/// <summary>
/// A printer announced on the network (mDNS).
/// </summary>
public class DiscoveredPrinter : ModelBase
{
    public string Name { get; set; }
    [Required]
    public string IP { get; set; }
    public string HostName { get; set; }
    public BackendType Backend { get; set; }
    /// <summary>The model the printer announces (ty).</summary>
    public string Model { get; set; }
    /// <summary>IEEE-1284 id built from the announced usb_MFG/usb_MDL.</summary>
    public string PnpId { get; set; }
    public bool Hide { get; set; }
}
