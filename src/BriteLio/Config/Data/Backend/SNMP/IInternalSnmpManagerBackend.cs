/*
 * Narrows IInternalDataBackend to SnmpGlobalConfig, adding no members of its own.
 */
using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Backend.SNMP;

public interface IInternalSnmpManagerBackend : IInternalDataBackend<SnmpGlobalConfig>
{
}
