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
    /// <summary>The update server's firmware versions list.</summary>
    string FirmwareVersionsUrl { get; }
    /// <summary>A file holding the running firmware's version.</summary>
    string FirmwareVersionFilePath { get; }
    /// <summary>The activity record of the device's personal printing service.</summary>
    string PersonalPrintingActivityFilePath { get; }
    /// <summary>The configuration file of the device's SNMP agent (snmpd).</summary>
    string SnmpAgentConfigPath { get; }
    /// <summary>The environment file the device's tools read (the HTTP proxy is applied there).</summary>
    string EnvironmentFilePath { get; }
    /// <summary>
    /// The certificate store: one PEM file per certificate; locked uploads wait in its
    /// "unconfirmed" subfolder. Unset: "certificates" in the data folder.
    /// </summary>
    string CertificateStorePath { get; }
    /// <summary>Base address of the universal-print sign-in service (device-code sign-in).</summary>
    string MupSignInUrl { get; }
    /// <summary>Base address of the universal-print service that printers are registered with.</summary>
    string MupServiceUrl { get; }
    /// <summary>The folder of the device's service files, where the IPP proxies' files go.</summary>
    string IppProxyServicePath { get; }
    /// <summary>The kernel's USB printer class folder: one folder per port with device/ieee1284_id.</summary>
    string UsbPrinterPath { get; }
    /// <summary>Seconds between two rounds of automatic printer adding (60 when unset).</summary>
    int AutoAddIntervalSeconds { get; }
}
