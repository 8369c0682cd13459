using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Backend.Monitoring;

/// <summary>
/// Asks a network device for SNMP values.
/// </summary>
public interface IExternalSnmpMonitoringBackend
{
    /// <summary>
    /// The values by OID that the device has; null when it does not answer or no version is on.
    /// </summary>
    Task<Dictionary<string, string>> Get(string address, PrinterSnmpConfig config, IReadOnlyList<string> oids);
}
