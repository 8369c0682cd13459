/*
 * Binds a backup's areas by property name, so JSON keys must match these names.
 * ModernizeOldSNMPBackupFormat reshapes older backups into this form first.
 */
using System.ComponentModel.DataAnnotations;
using BriteLio.Transport.Models.Authentication;
using BriteLio.Transport.Models.Certificate;
using BriteLio.Transport.Models.DiscoverPrinter;
using BriteLio.Transport.Models.Network;
using BriteLio.Transport.Models.PersonalPrinting.RequestModel;
using BriteLio.Transport.Models.Printing;
using BriteLio.Transport.Models.Service;
using BriteLio.Transport.Models.SNMP;
using BriteLio.Transport.Models.Time;

namespace BriteLio.Transport.Models.Maintenance;

/// <summary>
/// The stored configuration of every area, as exported and imported. An area left out (null) is
/// not restored by an import.
/// </summary>
public class ConfigurationBackup : ModelBase
{
    /// <summary>
    /// A backup without Security fails validation with ERROR_BACKUP_DATA_INVALID; every other area
    /// may be missing.
    /// </summary>
    [Required(ErrorMessage = "ERROR_BACKUP_DATA_INVALID")]
    public SecurityConfig Security { get; set; }
    public PrinterConfig Printer { get; set; }
    /// <summary>
    /// Old backups spell this key Findpritner; the old-format conversion renames it so it binds
    /// here.
    /// </summary>
    public DiscoverConfig FindPrinter { get; set; }
    /// <summary>
    /// This, SnmpManager and each printer's SnmpConfig are the sections reduced by the old-format
    /// conversion.
    /// </summary>
    public SnmpAgentConfig SnmpAgent { get; set; }
    public SnmpGlobalConfig SnmpManager { get; set; }
    public NetworkConfig Network { get; set; }
    public TimeConfig Time { get; set; }
    public LogConfig Logging { get; set; }
    public SslConfig SslConfig { get; set; }
    public ProxyConfig HttpProxy { get; set; }
    public DalroToConfig DalroTo { get; set; }
    public PPRequestModel PersonalPrinting { get; set; }
    public string EzeepRefreshToken { get; set; }
}
