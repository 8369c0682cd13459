namespace BriteLio.Common.Logging;

/// <summary>
/// Hands out a log handler named after its owner.
/// </summary>
public interface ILogService
{
    ILogHandler GetHandler<T>(T owner);
}
