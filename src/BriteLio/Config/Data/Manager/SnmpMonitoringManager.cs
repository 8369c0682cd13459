using BriteLio.Config.Data.Backend.Monitoring;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Printing;

namespace BriteLio.Config.Data.Manager;

/// <summary>
/// Asks a network printer for its status values, with its own SNMP settings or the manager's
/// defaults.
/// </summary>
public class SnmpMonitoringManager
{
    /// <summary>The values asked for: name in the answer, OID (SNMPv2-MIB, HOST-RESOURCES-MIB, Printer-MIB).</summary>
    private static readonly (string Name, string Oid)[] StatusValues =
    {
        ("Description", ".1.3.6.1.2.1.1.1.0"),
        ("Name", ".1.3.6.1.2.1.1.5.0"),
        ("DeviceStatus", ".1.3.6.1.2.1.25.3.2.1.5.1"),
        ("PrinterStatus", ".1.3.6.1.2.1.25.3.5.1.1.1"),
        ("DetectedErrorState", ".1.3.6.1.2.1.25.3.5.1.2.1"),
        ("ConsoleDisplay", ".1.3.6.1.2.1.43.16.5.1.2.1.1"),
    };

    private readonly IExternalSnmpMonitoringBackend _backend;
    private readonly ISnmpManagerManager _defaults;

    public SnmpMonitoringManager(IExternalSnmpMonitoringBackend backend, ISnmpManagerManager defaults)
    {
        _backend = backend;
        _defaults = defaults;
    }

    /// <summary>The printer's status values by name; null when it does not answer.</summary>
    public async Task<Dictionary<string, string>> RequestPrinter(Printer printer)
    {
        var config = printer.SnmpConfig ?? _defaults.GetData();
        var values = await _backend.Get(printer.Address.Computer, config, StatusValues.Select(v => v.Oid).ToList());
        return values?.ToDictionary(pair => StatusValues.First(v => v.Oid == pair.Key).Name, pair => pair.Value);
    }
}
