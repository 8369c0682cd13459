/*
 * Types IDataManager for the system configuration and adds no members.
 */
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Manager.Interfaces;

public interface ISystemDataManager : IDataManager<SystemConfig>
{
}
