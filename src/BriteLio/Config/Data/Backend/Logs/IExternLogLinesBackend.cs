using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Backend.Logs;

/// <summary>
/// The service's own log file (settings.LogFilePath), as lines.
/// </summary>
public interface IExternLogLinesBackend
{
    LogLines LoadData();
    /// <summary>The last lines of the log, oldest first.</summary>
    LogLines LoadTail(int lines);
    /// <summary>Replaces the log with the given lines; empty lines clear it.</summary>
    void SaveData(LogLines data);
}
