/*
 * Runs one round of automatic adding under the shared printer lock. The round checks that both
 * discovery and automatic adding are switched on, triggers a discovery broadcast, and drops
 * printers that are hidden, already configured or do not match the search. The rest go to
 * PrinterSaveCommandHelper.AddPrinters, which numbers them and looks up their PnP ids and drivers.
 * The stored change uses applyToRuntime false, and the returned count stays zero whenever nothing
 * was stored.
 */
using BriteLio.Config.Data.Backend.DalroTo;
using BriteLio.Config.Data.Backend.Mup;
using BriteLio.Config.Data.Commands.Printer;
using BriteLio.Config.Data.Manager.Interfaces;

namespace BriteLio.Config.Data.Manager.AutoAddPrinter;

/// <summary>
/// One round of automatic adding: every discovered printer that is not hidden, not configured
/// yet (by address) and matches the settings' search is added to the printer configuration.
/// </summary>
public class AutoAddManager : IAutoAddManager
{
    private readonly IFindPrinterManager _findPrinterManager;
    private readonly IServiceDataManager _serviceManager;
    private readonly IUsbPrinterManager _usbPrinterManager;
    private readonly IMupDriverBackend _driverBackend;

    public AutoAddManager(IFindPrinterManager findPrinterManager, IServiceDataManager serviceManager, IUsbPrinterManager usbPrinterManager, IMupDriverBackend driverBackend)
    {
        _findPrinterManager = findPrinterManager;
        _serviceManager = serviceManager;
        _usbPrinterManager = usbPrinterManager;
        _driverBackend = driverBackend;
    }

    /// <summary>
    /// True only when discovery and its auto-add settings are both active; a null
    /// AutoAddServiceSettings counts as off.
    /// </summary>
    public bool IsActive
    {
        get
        {
            var config = _findPrinterManager.GetData();
            return config.IsActive && config.AutoAddServiceSettings?.IsActive == true;
        }
    }

    public int AddDiscoveredPrinters()
    {
        // Held across the check, the broadcast and the save, so two rounds cannot interleave and
        // add the same printer twice.
        lock (PrinterBackend.PrinterLock)
        {
            if (!IsActive)
                return 0;
            // The search text comes from the settings returned with this broadcast, not from the
            // earlier IsActive read.
            var discovered = _findPrinterManager.PrinterBroadCast();
            var search = discovered.AutoAddServiceSettings?.Search;
            var added = 0;
            _serviceManager.Action(action =>
            {
                // Matching compares the exact Computer string with the discovered IP. A configured
                // printer without an address contributes null.
                var addresses = action.Data.PrinterConfig.Printers.Select(p => p.Address?.Computer).ToHashSet();
                // Example: a search for "laser" keeps a printer named "HP LaserJet" or one of
                // model "LaserJet Pro". An empty or whitespace search keeps every printer that is
                // not hidden and not configured.
                var toAdd = discovered.Printers
                    .Where(p => !p.Hide && !addresses.Contains(p.IP)
                                && (string.IsNullOrWhiteSpace(search)
                                    || (p.Name ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase)
                                    || (p.Model ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase)))
                    .Select(p => PrinterSaveCommandHelper.ToAddPrinter(p, false, false))
                    .ToList();
                // Returning false tells Action not to store anything, and added stays 0.
                if (toAdd.Count == 0)
                    return false;
                action.Data.PrinterConfig.Printers = PrinterSaveCommandHelper.AddPrinters(
                    toAdd, action.Data.PrinterConfig, _findPrinterManager, _usbPrinterManager, _driverBackend).ToList();
                added = toAdd.Count;
                return true;
            }, false);
            return added;
        }
    }
}
