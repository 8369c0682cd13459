/*
 * Types IDataManager for the time configuration and adds no members.
 */
using BriteLio.Transport.Models.Time;

namespace BriteLio.Config.Data.Manager.Interfaces;

public interface ITimeDataManager : IDataManager<TimeConfig>
{
}
