namespace BriteLio.Config.Hosting;

/// <summary>
/// The service's settings, bound from the "Settings" section of appsettings.json.
/// </summary>
public interface ISettings
{
    /// <summary>Folder that holds the stored configuration, one JSON file per model.</summary>
    string DataPath { get; }
    /// <summary>The service's own log file.</summary>
    string LogFilePath { get; }
    /// <summary>A folder searched first for the device's tools.</summary>
    string DeviceToolsPath { get; }
    string Theme { get; }
    bool AllowLocalhost { get; }
    int WlanAccessPointLifetimeMinutes { get; }
    string FirmwareUpdateBinaryPath { get; }
    double SessionTimeoutHours { get; }
    string ExternalSyslogFilePath { get; }
    string ExternalSyslogAdditionalFileNames { get; }
}
