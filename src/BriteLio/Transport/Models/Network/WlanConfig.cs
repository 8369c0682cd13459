namespace BriteLio.Transport.Models.Network;

/// <summary>
/// The WLAN radio, the network the device joins and whether it opens its access point at start.
/// </summary>
public class WlanConfig : ModelBase
{
    public bool RadioEnabled { get; set; }
    public bool ApEnabled { get; set; }
    public string SSID { get; set; }
    public string BSSID { get; set; }
    public string Password { get; set; }
}
