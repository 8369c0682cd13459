/*
 * Load-and-save backend for the stored SystemConfig model; it adds no members.
 */
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Backend.Maintenance;

public interface IInternSystemDataBackend : IInternalDataBackend<SystemConfig>
{
}
