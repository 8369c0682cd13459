namespace BriteLio.Common.Logging;

/// <summary>
/// A log handler that discards every message.
/// </summary>
public class NoLogService : ILogHandler
{
    public void Debug(object message) { }
    public void Information(object message) { }
    public void Warning(object message) { }
    public void Error(object message) { }
}
