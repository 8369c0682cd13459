using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Backend.Network;

/// <summary>
/// The device's WLAN: SaveData sets the radio and joins the configured network.
/// </summary>
public interface IExternalWlanBackend : IExternalDataBackend<WlanConfig>
{
    void RadioEnabled(bool enabled);
    void ApEnable();
    void ApDisable();
    bool HasWiFiOrEthernetNetworkConnection();
    int CountClientsConnectedToAccessPoint();
    IEnumerable<WlanNetwork> List();
    void Disconnect();
}
