/*
 * Keeps the log settings as logs.json in the data folder through the shared JSON backend.
 */
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Backend.Logs;

public class LogConfigDataBackend : JsonInternBackend<LogConfig>, IInternLogConfigDataBackend
{
    public LogConfigDataBackend(ISettings settings) : base(settings, "logs.json") { }
}
