/*
 * Serves the WLAN settings through DataManagerBase and keeps the external WLAN backend as well,
 * passing network scans and disconnects straight to it.
 */
using BriteLio.Config.Data.Backend.Network;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Manager;

public class WlanManager : DataManagerBase<WlanConfig>, IWlanManager
{
    private readonly IExternalWlanBackend _externBackend;

    public WlanManager(IInternalWlanBackend intern, IExternalWlanBackend externBackend)
        : base(intern, externBackend)
    {
        _externBackend = externBackend;
    }

    public IEnumerable<WlanNetwork> List() => _externBackend.List();

    public void Disconnect() => _externBackend.Disconnect();
}
