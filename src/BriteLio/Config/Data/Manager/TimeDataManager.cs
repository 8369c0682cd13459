/*
 * Serves the time configuration through DataManagerBase, built on the internal time backend alone.
 */
using BriteLio.Config.Data.Backend.Time;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Time;

namespace BriteLio.Config.Data.Manager;

public class TimeDataManager : DataManagerBase<TimeConfig>, ITimeDataManager
{
    public TimeDataManager(IInternTimeDataBackend backend) : base(backend) { }
}
