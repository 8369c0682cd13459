using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Backend.Network;

/// <summary>
/// Sets the stored IPv4 and 802.1X settings on the device's wired connection.
/// </summary>
public interface IExternalNetworkDataBackend : IExternalDataBackend<NetworkConfig>
{
}
