/*
 * Types IDataManager for the log configuration and adds no members.
 */
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Manager;

public interface ILogManager : IDataManager<LogConfig>
{
}
