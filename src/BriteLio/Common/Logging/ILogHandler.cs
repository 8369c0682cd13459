namespace BriteLio.Common.Logging;

/// <summary>
/// Writes log entries for one owner. Messages may be strings or any object, which is serialized.
/// </summary>
public interface ILogHandler
{
    void Debug(object message);
    void Information(object message);
    void Warning(object message);
    void Error(object message);
}
