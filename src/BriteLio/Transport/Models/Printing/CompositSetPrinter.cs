using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Transport.Models.Printing;

/// <summary>
/// A printer together with its SNMP settings, set in one go.
/// </summary>
public class CompositSetPrinter : ModelBase
{
    public Printer Printer { get; set; }
    public PrinterSnmpConfig SnmpConfig { get; set; }
}
