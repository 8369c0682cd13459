/*
 * Finds the newest firmware update for this device from a JSON version list that is fetched from
 * the update server and cached in the data folder. RefreshCacheAsync downloads the list, checks
 * that it parses, then writes the cache file. ReadCachedApplicableFirmwareVersionsInfo does not
 * fetch anything itself. It reports staleness through its callback, then reads the cache and
 * filters the entries by the device theme and the running version.
 */
using System.Net;
using BriteLio.Common;
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Backend.Maintenance;

public class FirmwareVersionsInfo : IFirmwareVersionsInfo
{
    private static readonly TimeSpan MaxCacheAge = TimeSpan.FromDays(1);
    private readonly ISettings _settings;
    private readonly IHost _host;
    private readonly IFirmwareVersionsInfoParser _parser;
    private readonly string _cachePath;

    public FirmwareVersionsInfo(ISettings settings, IHost host, IFirmwareVersionsInfoParser parser)
    {
        _settings = settings;
        _host = host;
        _parser = parser;
        _cachePath = Path.Combine(settings.DataPath ?? string.Empty, "firmware-versions.json");
    }

    public bool IsCacheStale()
    {
        return !File.Exists(_cachePath) || DateTime.UtcNow - File.GetLastWriteTimeUtc(_cachePath) > MaxCacheAge;
    }

    public HttpClient CreateHttpClientWithProxy()
    {
        var handler = new HttpClientHandler();
        var proxy = _host.GetEnvironmentHttpProxy();
        if (!string.IsNullOrWhiteSpace(proxy))
            handler.Proxy = new WebProxy(proxy);
        return new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
    }

    public async Task RefreshCacheAsync(HttpClient httpClient, CancellationToken cancellationToken = default)
    {
        var json = await httpClient.GetStringAsync(_settings.FirmwareVersionsUrl, cancellationToken);
        // Parsing before the write keeps a reply that is not a version list out of the cache:
        // Parse throws and the old file stays.
        _parser.Parse(json);
        _host.FileSystem.WriteAllText(_cachePath, json);
    }

    public FirmwareVersionEntry ReadCachedApplicableFirmwareVersionsInfo(Action onRefreshNeeded)
    {
        if (IsCacheStale())
            onRefreshNeeded?.Invoke();

        var json = _host.FileSystem.ReadAllText(_cachePath);
        if (string.IsNullOrWhiteSpace(json))
            return null;

        // A missing or unparsable running version counts as 0.0, so every entry with a parsable
        // version qualifies.
        var running = ParseVersion(_host.FileSystem.ReadAllText(_settings.FirmwareVersionFilePath)) ?? new Version(0, 0);
        var theme = Global.THEME.ToString();
        // Entries with no themes apply to every theme. For example, running 1.2 with entries 1.10
        // and 1.3 returns 1.10, since Version compares each part as a number.
        return _parser.Parse(json)
            .Where(entry => entry.Themes == null || entry.Themes.Count == 0 || entry.Themes.Contains(theme, StringComparer.OrdinalIgnoreCase))
            .Select(entry => (entry, version: ParseVersion(entry.Version)))
            .Where(item => item.version != null && item.version > running)
            .OrderByDescending(item => item.version)
            .Select(item => item.entry)
            .FirstOrDefault();
    }

    private static Version ParseVersion(string text)
    {
        return Version.TryParse(text?.Trim(), out var version) ? version : null;
    }
}
