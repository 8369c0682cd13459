using BriteLio.Common.Attribute.Validation;
using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Transport.Models.Printing;

public class Printer : ModelBase
{
    public int PrnUIdx { get; set; }

    /// <summary>The printer's queue name.</summary>
    [PrinterName]
    public string PrnName { get; set; }

    /// <summary>Set when the printer was added and not yet seen by the user.</summary>
    public bool New { get; set; }

    public PrinterAddress Address { get; set; } = new PrinterAddress();

    /// <summary>IEEE-1284 device id (MFG:...;MDL:...;) as the printer reports it.</summary>
    public string PnpId { get; set; }

    /// <summary>The CUPS driver (PPD name) chosen for the printer.</summary>
    public string Driver { get; set; }

    /// <summary>SNMP settings for monitoring this printer; null uses the manager's defaults.</summary>
    public PrinterSnmpConfig SnmpConfig { get; set; }
}
