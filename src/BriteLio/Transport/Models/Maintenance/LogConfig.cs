namespace BriteLio.Transport.Models.Maintenance;

/// <summary>
/// The stored logging settings.
/// </summary>
public class LogConfig : ModelBase
{
    public bool DebugEnabled { get; set; }
    /// <summary>A remote syslog server; empty for none.</summary>
    public string SyslogServer { get; set; } = "";
}
