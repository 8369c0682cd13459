using BriteLio.Common;
using BriteLio.Config.Data.Backend.DalroTo;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Printing;

namespace BriteLio.Config.Data.Manager;

/// <summary>
/// Older configurations name a USB printer by the port it was on ("lp0", "/dev/usb/lp0",
/// "USB1"); now a USB printer is named by its device URI (usb://MFG/MDL?serial=SN), which stays
/// the same on any port. An old entry becomes the URI of the connected USB printer of the same
/// model (by the PnP ids); one whose model is unknown or not connected is left as it is.
/// </summary>
public class UsbPortMigration : IUsbPortMigration
{
    private readonly IServiceDataManager _serviceManager;
    private readonly IUsbPrinterManager _usbPrinterManager;

    public UsbPortMigration(IServiceDataManager serviceManager, IUsbPrinterManager usbPrinterManager)
    {
        _serviceManager = serviceManager;
        _usbPrinterManager = usbPrinterManager;
    }

    public int Migrate()
    {
        lock (PrinterBackend.PrinterLock)
        {
            var oldEntries = _serviceManager.GetData().PrinterConfig.Printers.Count(IsOldUsbEntry);
            if (oldEntries == 0)
                return 0;

            var connected = _usbPrinterManager.GetData().Printers.ToList();
            var migrated = 0;
            _serviceManager.Action(action =>
            {
                foreach (var printer in action.Data.PrinterConfig.Printers.Where(IsOldUsbEntry))
                {
                    var match = connected.Where(usb => PnpId.SameModel(usb.PnpId, printer.PnpId)).ToList();
                    if (match.Count != 1)
                        continue;
                    printer.Address.Device = match[0].Address.Device;
                    migrated++;
                }
                return migrated > 0;
            }, false);
            return migrated;
        }
    }

    private static bool IsOldUsbEntry(Printer printer)
    {
        return printer.Address?.Backend == BackendType.Usb
               && !string.IsNullOrEmpty(printer.Address.Device)
               && !printer.Address.Device.StartsWith("usb://", StringComparison.OrdinalIgnoreCase);
    }
}
