/*
 * Keeps the SystemStatus model as maintenance.json in the data folder through the shared JSON
 * backend.
 */
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Backend.Maintenance;

public class MaintenanceDataBackend : JsonInternBackend<SystemStatus>, IInternMaintenanceDataBackend
{
    public MaintenanceDataBackend(ISettings settings) : base(settings, "maintenance.json") { }
}
