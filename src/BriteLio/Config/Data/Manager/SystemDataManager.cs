/*
 * Serves the system configuration through DataManagerBase, built on the internal system backend
 * alone, with no added members.
 */
using BriteLio.Config.Data.Backend.Maintenance;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Manager;

public class SystemDataManager : DataManagerBase<SystemConfig>, ISystemDataManager
{
    public SystemDataManager(IInternSystemDataBackend backend) : base(backend) { }
}
