namespace BriteLio.Transport.Models.Network;

/// <summary>
/// A WLAN network found by a scan.
/// </summary>
public class WlanNetwork
{
    public string SSID { get; set; }
    public bool Connected { get; set; }
    public int SignalPercent { get; set; }
}
