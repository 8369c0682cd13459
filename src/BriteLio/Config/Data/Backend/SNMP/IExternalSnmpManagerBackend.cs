using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Backend.SNMP;

/// <summary>Applies the proxy switch to the device's agent.</summary>
public interface IExternalSnmpManagerBackend : IExternalDataBackend<SnmpGlobalConfig>
{
}
