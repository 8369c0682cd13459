/*
 * Serves the wired network settings through DataManagerBase and gives it both the internal and the
 * external network backend, so Action can store a change and apply it to the device.
 */
using BriteLio.Config.Data.Backend.Network;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Manager;

public class NetworkDataManager : DataManagerBase<NetworkConfig>, INetworkDataManager
{
    public NetworkDataManager(IInternalNetworkDataBackend intern, IExternalNetworkDataBackend externBackend)
        : base(intern, externBackend)
    {
    }
}
