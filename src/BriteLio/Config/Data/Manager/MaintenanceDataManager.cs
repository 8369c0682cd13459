/*
 * Serves SystemStatus through DataManagerBase, built on the internal maintenance backend alone,
 * with no members of its own.
 */
using BriteLio.Config.Data.Backend.Maintenance;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Manager;

public class MaintenanceDataManager : DataManagerBase<SystemStatus>, IMaintenanceDataManager
{
    public MaintenanceDataManager(IInternMaintenanceDataBackend backend) : base(backend) { }
}
