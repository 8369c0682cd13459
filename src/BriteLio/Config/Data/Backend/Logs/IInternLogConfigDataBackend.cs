/*
 * Load-and-save backend for the stored LogConfig model; it adds no members.
 */
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Backend.Logs;

public interface IInternLogConfigDataBackend : IInternalDataBackend<LogConfig>
{
}
