using BriteLio.Transport.Models.Printing;

namespace BriteLio.Config.Data.Manager.Interfaces;

public interface IUsbPrinterManager
{
    /// <summary>The printers attached to the device's USB ports now.</summary>
    ConnectedUsbPrinters GetData();
}
