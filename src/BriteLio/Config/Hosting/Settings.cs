/*
 * Holds the configured paths, addresses, switches and timings. PlatformTopic binds it from the
 * Settings section, calls ResolvePaths with the content root and registers that one instance as
 * ISettings.
 */
namespace BriteLio.Config.Hosting;

public class Settings : ISettings
{
    public string DataPath { get; set; }
    public string LogFilePath { get; set; }
    public string DeviceToolsPath { get; set; }
    public string Theme { get; set; }
    public bool AllowLocalhost { get; set; }
    public int WlanAccessPointLifetimeMinutes { get; set; }
    public string FirmwareUpdateBinaryPath { get; set; }
    public double SessionTimeoutHours { get; set; }
    public string ExternalSyslogFilePath { get; set; }
    public string ExternalSyslogAdditionalFileNames { get; set; }
    public string FirmwareVersionsUrl { get; set; }
    public string FirmwareVersionFilePath { get; set; }
    public string PersonalPrintingActivityFilePath { get; set; }
    public string SnmpAgentConfigPath { get; set; }
    public string EnvironmentFilePath { get; set; }
    public string CertificateStorePath { get; set; }

    public string MupSignInUrl { get; set; }
    public string MupServiceUrl { get; set; }
    public string IppProxyServicePath { get; set; }
    public string UsbPrinterPath { get; set; }
    public int AutoAddIntervalSeconds { get; set; }
    /// <summary>
    /// Makes every relative path absolute against the content root.
    /// </summary>
    public Settings ResolvePaths(string root)
    {
        // Picks every public writable string property whose name ends in Path. URL and file-name
        // properties are skipped, so a new path property is resolved only if named that way.
        foreach (var property in GetType().GetProperties().Where(p => p.PropertyType == typeof(string) && p.Name.EndsWith("Path") && p.CanWrite))
        {
            var value = (string)property.GetValue(this);
            // Null, blank and rooted values stay as given. For example, root /srv/app with
            // logs/../data becomes /srv/app/data, since GetFullPath collapses the dot segments.
            if (!string.IsNullOrWhiteSpace(value) && !Path.IsPathRooted(value))
                property.SetValue(this, Path.GetFullPath(Path.Combine(root, value)));
        }
        // Returning the same instance lets it be chained right after binding.
        return this;
    }
}
