using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace BriteLio.Common.Logging;

/// <summary>
/// Writes to the ASP.NET Core logger and appends each entry to the service's log file, which the
/// Logs jobs read. Each handler is also a log service, so a handler can be handed on as one.
/// </summary>
public class LogService : ILogService, ILogHandler
{
    private static readonly object FileLock = new object();
    private readonly ILoggerFactory _loggerFactory;
    private readonly string _logFilePath;
    private readonly ILogger _logger;
    private readonly string _category;

    public LogService(ILoggerFactory loggerFactory, string logFilePath)
        : this(loggerFactory, logFilePath, nameof(LogService))
    {
    }

    private LogService(ILoggerFactory loggerFactory, string logFilePath, string category)
    {
        _loggerFactory = loggerFactory;
        _logFilePath = logFilePath;
        _category = category;
        _logger = loggerFactory.CreateLogger(category);
    }

    public ILogHandler GetHandler<T>(T owner)
    {
        return new LogService(_loggerFactory, _logFilePath, owner?.GetType().Name ?? typeof(T).Name);
    }

    public void Debug(object message) => Write(LogLevel.Debug, "DEBUG", message);
    public void Information(object message) => Write(LogLevel.Information, "INFO", message);
    public void Warning(object message) => Write(LogLevel.Warning, "WARN", message);
    public void Error(object message) => Write(LogLevel.Error, "ERROR", message);

    private void Write(LogLevel level, string levelName, object message)
    {
        var text = message as string ?? (message is Exception e ? e.ToString() : Serialize(message));
        _logger.Log(level, "{Message}", text);
        if (string.IsNullOrWhiteSpace(_logFilePath))
            return;
        var line = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {levelName} {_category}: {text?.Replace('\n', ' ').Replace("\r", "")}";
        lock (FileLock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_logFilePath)));
            File.AppendAllText(_logFilePath, line + Environment.NewLine);
        }
    }

    private static string Serialize(object message)
    {
        try
        {
            return JsonConvert.SerializeObject(message, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 4 });
        }
        catch (Exception)
        {
            return message?.ToString();
        }
    }
}
