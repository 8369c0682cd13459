using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Manager.Interfaces;

/// <summary>
/// The wired connection's settings; a change applied to the runtime sets IPv4 and 802.1X on the
/// device.
/// </summary>
public interface INetworkDataManager : IDataManager<NetworkConfig>
{
}
