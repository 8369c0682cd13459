/*
 * Types IDataManager for SystemStatus and adds no members of its own.
 */
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Manager.Interfaces;

public interface IMaintenanceDataManager : IDataManager<SystemStatus>
{
}
