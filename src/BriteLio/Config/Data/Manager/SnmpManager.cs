/*
 * Serves the SNMP query defaults through DataManagerBase and also keeps the external backend, so
 * stored settings can be pushed to the device without running an Action.
 */
using BriteLio.Config.Data.Backend.SNMP;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Manager;

public class SnmpManager : DataManagerBase<SnmpGlobalConfig>, ISnmpManagerManager
{
    private readonly IExternalSnmpManagerBackend _extern;

    public SnmpManager(IInternalSnmpManagerBackend intern, IExternalSnmpManagerBackend externBackend)
        : base(intern, externBackend)
    {
        _extern = externBackend;
    }

    public void ApplyStoredProxy()
    {
        // Sends the whole stored model to the external backend, not just the proxy switch.
        _extern.SaveData(GetData());
    }
}
