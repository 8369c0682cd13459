using BriteLio.Common.Logging;

namespace BriteLio.Common.Sections;

/// <summary>
/// Logs the start and the end of a section of work: <c>using (new LogSection(log, "name")) { ... }</c>.
/// </summary>
public class LogSection : IDisposable
{
    private readonly ILogHandler _log;
    private readonly string _name;

    public LogSection(ILogHandler log, string name)
    {
        _log = log;
        _name = name;
        _log?.Debug($"{_name}: start");
    }

    public void Dispose()
    {
        _log?.Debug($"{_name}: end");
    }
}
