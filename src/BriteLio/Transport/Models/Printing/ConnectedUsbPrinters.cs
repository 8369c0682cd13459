namespace BriteLio.Transport.Models.Printing;

/// <summary>
/// The printers attached to the device's USB ports.
/// </summary>
public class ConnectedUsbPrinters : ModelBase
{
    public IEnumerable<Printer> Printers { get; set; } = new List<Printer>();
}
