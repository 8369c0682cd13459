/*
 * Vendor, model and driver name of one entry, as plain strings.
 */
namespace BriteLio.Transport.Models.Mup;

public class MupDriverItem
{
    public string Vendor { get; set; }
    public string Model { get; set; }
    public string Driver { get; set; }
}
