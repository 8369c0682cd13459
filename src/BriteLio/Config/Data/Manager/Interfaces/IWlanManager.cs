using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Manager.Interfaces;

/// <summary>
/// The WLAN settings; a change applied to the runtime sets the radio and joins the network.
/// </summary>
public interface IWlanManager : IDataManager<WlanConfig>
{
    /// <summary>Scans for networks.</summary>
    IEnumerable<WlanNetwork> List();
    /// <summary>Leaves the WLAN network; throws when that fails.</summary>
    void Disconnect();
}
