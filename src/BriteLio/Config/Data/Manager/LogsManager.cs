/*
 * Serves the log configuration through DataManagerBase, built on the internal log backend alone.
 */
using BriteLio.Config.Data.Backend.Logs;
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Manager;

public class LogsManager : DataManagerBase<LogConfig>, ILogManager
{
    public LogsManager(IInternLogConfigDataBackend backend) : base(backend) { }
}
