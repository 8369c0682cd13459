using BriteLio.Common;
using BriteLio.Common.Attribute.Validation;
using BriteLio.Config.Data.Backend.Mup;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.DiscoverPrinter;
using BriteLio.Transport.Models.Mup;

namespace BriteLio.Config.Data.Commands.Printer
{
    // Inside this namespace "Printer" would name the namespace itself; the model is imported here.
    using BriteLio.Transport.Models.Printing;

    /// <summary>
    /// The rules the printer jobs share: adding printers, their PnP ids and CUPS drivers, and
    /// setting one printer with its SNMP settings.
    /// </summary>
    public static class PrinterSaveCommandHelper
    {
        /// <summary>
        /// Gives each printer without a PnP id the id of the discovered printer at its address or
        /// of the USB printer at its device URI.
        /// </summary>
        public static IEnumerable<Printer> AddPnpId(IEnumerable<Printer> printers, IEnumerable<DiscoveredPrinter> mDnsPrinters, IEnumerable<Printer> usbPrinters)
        {
            var discovered = mDnsPrinters?.ToList() ?? new List<DiscoveredPrinter>();
            var usb = usbPrinters?.ToList() ?? new List<Printer>();
            return printers.Select(printer =>
            {
                if (string.IsNullOrEmpty(printer.PnpId) && printer.Address != null)
                {
                    printer.PnpId = printer.Address.Backend == BackendType.Usb
                        ? usb.FirstOrDefault(u => u.Address.Device == printer.Address.Device)?.PnpId
                        : discovered.FirstOrDefault(d => d.IP == printer.Address.Computer && d.PnpId != null)?.PnpId;
                }
                return printer;
            }).ToList();
        }

        /// <summary>
        /// Gives each printer without a driver the installed CUPS driver made for its model (by
        /// the driver's device id, else by its make and model text).
        /// </summary>
        public static IEnumerable<Printer> AddCupsDriver(IEnumerable<Printer> printers, IMupDriverBackend driverBackend)
        {
            MupDriverMapping[] drivers = null;
            return printers.Select(printer =>
            {
                var model = PnpId.Get(printer.PnpId, "MDL");
                if (string.IsNullOrEmpty(printer.Driver) && model != null)
                {
                    drivers ??= driverBackend.LoadData().ToArray();
                    var makeAndModel = $"{PnpId.Get(printer.PnpId, "MFG")} {model}".Trim();
                    printer.Driver = (drivers.FirstOrDefault(d => PnpId.SameModel(d.DeviceId, printer.PnpId))
                                      ?? drivers.FirstOrDefault(d => string.Equals(d.Model, makeAndModel, StringComparison.OrdinalIgnoreCase)))?.Driver;
                }
                return printer;
            }).ToList();
        }

        /// <summary>
        /// The configured printers followed by the given ones, each of those with the lowest free
        /// PrnUIdx, the New flag, its PnP id and its driver.
        /// </summary>
        public static IEnumerable<Printer> AddPrinters(IEnumerable<AddPrinter> toAdd, PrinterConfig config, IFindPrinterManager findPrinterManager, IUsbPrinterManager usbPrinterManager, IMupDriverBackend driverBackend)
        {
            var existing = config.Printers?.ToList() ?? new List<Printer>();
            var used = existing.Select(p => p.PrnUIdx).ToHashSet();
            var added = toAdd.ToList();
            foreach (var printer in added)
            {
                var index = 1;
                while (used.Contains(index))
                    index++;
                used.Add(index);
                printer.PrnUIdx = index;
                printer.New = true;
            }

            var withIds = AddPnpId(added, findPrinterManager.GetData().Printers, usbPrinterManager.GetData().Printers);
            return existing.Concat(AddCupsDriver(withIds, driverBackend)).ToList();
        }

        /// <summary>
        /// The printer to add for a discovered one: its name made a valid queue name (unless
        /// keepName), addressed by its IP (or by its host name with useHostName).
        /// </summary>
        public static AddPrinter ToAddPrinter(DiscoveredPrinter printer, bool useHostName, bool keepName)
        {
            return new AddPrinter
            {
                PrnName = keepName ? printer.Name : PrinterNameAttribute.ToValidName(printer.Name),
                PnpId = printer.PnpId,
                Address = new PrinterAddress
                {
                    Backend = printer.Backend,
                    Computer = useHostName && !string.IsNullOrEmpty(printer.HostName) ? printer.HostName : printer.IP,
                },
            };
        }

        /// <summary>Replaces the printer with the same PrnUIdx by the given one and its SNMP settings.</summary>
        public static PrinterConfig UpdatePrinter(PrinterConfig config, CompositSetPrinter printer)
        {
            if (printer.Printer == null)
                return config;
            printer.Printer.SnmpConfig = printer.SnmpConfig;
            config.Printers = config.Printers.Select(p => p.PrnUIdx == printer.Printer.PrnUIdx ? printer.Printer : p).ToList();
            return config;
        }
    }
}
