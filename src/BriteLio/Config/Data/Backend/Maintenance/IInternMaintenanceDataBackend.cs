/*
 * Load-and-save backend for the stored SystemStatus model; it adds no members.
 */
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Backend.Maintenance;

public interface IInternMaintenanceDataBackend : IInternalDataBackend<SystemStatus>
{
}
