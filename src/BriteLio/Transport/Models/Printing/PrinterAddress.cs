using BriteLio.Common.Attribute.Validation;

namespace BriteLio.Transport.Models.Printing;

public class PrinterAddress : ModelBase
{
    public BackendType Backend { get; set; }

    /// <summary>Host name or IP address of a network printer; empty for USB printers.</summary>
    [HostName]
    public string Computer { get; set; }

    /// <summary>Device URI of a USB printer (usb://MFG/MDL?serial=SN); older entries hold a port name.</summary>
    public string Device { get; set; }
}
