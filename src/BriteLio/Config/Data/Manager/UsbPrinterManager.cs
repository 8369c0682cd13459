using BriteLio.Common;
using BriteLio.Common.Attribute.Validation;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Printing;

namespace BriteLio.Config.Data.Manager;

/// <summary>
/// Reads the USB printers from the kernel's printer class folder (UsbPrinterPath, e.g.
/// /sys/class/usbmisc): one folder per port (lp0, lp1, ...) holding device/ieee1284_id.
/// </summary>
public class UsbPrinterManager : IUsbPrinterManager
{
    private readonly ISettings _settings;

    public UsbPrinterManager(ISettings settings)
    {
        _settings = settings;
    }

    public ConnectedUsbPrinters GetData()
    {
        var printers = new List<Printer>();
        // An unset or missing folder gives an empty list, not an error.
        if (!string.IsNullOrEmpty(_settings.UsbPrinterPath) && Directory.Exists(_settings.UsbPrinterPath))
        {
            // Ordinal sorting keeps the order the same from call to call; note that lp10 sorts
            // before lp2.
            foreach (var port in Directory.GetDirectories(_settings.UsbPrinterPath).OrderBy(p => p, StringComparer.Ordinal))
            {
                var idFile = Path.Combine(port, "device", "ieee1284_id");
                // A port folder without an id file is skipped.
                if (!File.Exists(idFile))
                    continue;
                // Trim drops surrounding whitespace, such as the trailing newline of the kernel
                // file.
                var id = File.ReadAllText(idFile).Trim();
                var make = PnpId.Get(id, "MFG") ?? "Unknown";
                // Fallbacks apply when a field is missing: the make becomes "Unknown", the model
                // becomes the port folder's name (for example lp0), and without a serial the URI
                // has no query part. EscapeDataString turns a model such as "LaserJet 400" into
                // LaserJet%20400.
                var model = PnpId.Get(id, "MDL") ?? Path.GetFileName(port);
                var serial = PnpId.Get(id, "SN");
                printers.Add(new Printer
                {
                    PrnName = PrinterNameAttribute.ToValidName(model),
                    PnpId = id,
                    Address = new PrinterAddress
                    {
                        Backend = BackendType.Usb,
                        // The device URI as the CUPS usb backend names it.
                        Device = $"usb://{Uri.EscapeDataString(make)}/{Uri.EscapeDataString(model)}"
                                 + (serial == null ? string.Empty : "?serial=" + Uri.EscapeDataString(serial)),
                    },
                });
            }
        }
        return new ConnectedUsbPrinters { Printers = printers };
    }
}
