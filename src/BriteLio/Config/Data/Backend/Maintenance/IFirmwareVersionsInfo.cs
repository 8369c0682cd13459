using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Backend.Maintenance;

/// <summary>
/// The update server's firmware versions list, kept in a cache file.
/// </summary>
public interface IFirmwareVersionsInfo
{
    /// <summary>True when the cache is missing or older than a day.</summary>
    bool IsCacheStale();
    /// <summary>An HTTP client that goes through the environment's proxy when one is set.</summary>
    HttpClient CreateHttpClientWithProxy();
    /// <summary>Fetches the versions list and stores it as the cache; throws when that fails.</summary>
    Task RefreshCacheAsync(HttpClient httpClient, CancellationToken cancellationToken = default);
    /// <summary>
    /// The newest cached entry that applies to this device and is newer than the running firmware,
    /// or null. Calls onRefreshNeeded first when the cache is stale.
    /// </summary>
    FirmwareVersionEntry ReadCachedApplicableFirmwareVersionsInfo(Action onRefreshNeeded);
}
