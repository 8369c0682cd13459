namespace BriteLio.Transport.Models.Mup;

/// <summary>
/// One driver installed in CUPS (a line of lpinfo -l -m).
/// </summary>
public class MupDriverMapping
{
    public string Vendor { get; set; }
    public string Model { get; set; }
    /// <summary>The PPD name CUPS knows the driver by.</summary>
    public string Driver { get; set; }
    public string DeviceId { get; set; }
}
