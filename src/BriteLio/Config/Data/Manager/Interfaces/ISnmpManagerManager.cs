using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Manager.Interfaces;

/// <summary>
/// The defaults the hub queries printers with, and the agent's proxy switch.
/// </summary>
public interface ISnmpManagerManager : IDataManager<SnmpGlobalConfig>
{
    /// <summary>Applies the stored proxy setting to the device's agent (startup step).</summary>
    void ApplyStoredProxy();
}
