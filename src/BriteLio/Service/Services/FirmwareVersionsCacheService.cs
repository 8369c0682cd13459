/*
 * Keeps firmware download metadata cached from a hosted background loop. At start it refreshes if
 * IFirmwareVersionsInfo reports the cache stale, then sleeps until a jittered time around the next
 * UTC midnight and refreshes again, repeating until the host stops. Scheduled refreshes go through
 * RefreshCacheWithRetryAsync, which retries only errors IsTransientError accepts.
 * TriggerImmediateRefresh starts one extra, unretried refresh in the background, guarded by an
 * interlocked flag.
 */
using Microsoft.Extensions.Hosting;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Backend.Maintenance;
using System.Net.Http;

namespace BriteLio.Service.Services
{
    /// <summary>
    /// Cache firmware update download metadata.
    /// </summary>
    public class FirmwareVersionsCacheService : BackgroundService
    {
        private const int DailyFetchJitterHours = 2; // Updates will be done randomly within two hours around midnight UTC each day

        // -- Readonly Fields --
        private readonly IFirmwareVersionsInfo _firmwareVersionsInfo;
        private readonly ILogHandler _logHandler;
        // -- Fields --
        // Prevents concurrent/parallel immediate refresh requests
        private int _immediateRefreshInProgress = 0;

        private readonly System.Random _random = new System.Random();

        // -- Constructors --
        public FirmwareVersionsCacheService(IFirmwareVersionsInfo firmwareVersionsInfo, ILogService logService)
        {
            _firmwareVersionsInfo = firmwareVersionsInfo ?? throw new ArgumentNullException(nameof(firmwareVersionsInfo));
            // Throws when logService is null and also when GetHandler returns null, because the ??
            // applies to the whole conditional chain.
            _logHandler = logService?.GetHandler<FirmwareVersionsCacheService>(this) ?? throw new ArgumentNullException(nameof(logService));
        }

        // -- Methods --
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Any exception escaping this body ends the daily loop for good; it is logged with its
            // message only and nothing restarts it.
            try
            {
                _logHandler.Debug("Starting service...");
                
                // Initial load attempt
                if (_firmwareVersionsInfo.IsCacheStale())
                {
                    _logHandler.Information("Firmware version cache is stale or missing. Refreshing...");
                    // Retries happen inside this await, so the daily loop begins only after the
                    // first refresh has succeeded or given up.
                    await RefreshCacheWithRetryAsync(stoppingToken);
                }
                else
                {
                    _logHandler.Debug("Firmware version cache is fresh.");
                }

                // Daily Update Loop
                while (!stoppingToken.IsCancellationRequested)
                {
                    DateTime nextUpdateTime = CalcNextCacheUpdateTime();
                    TimeSpan delayUntilNext = nextUpdateTime - DateTime.UtcNow;

                    if (delayUntilNext > TimeSpan.Zero)
                    {
                        _logHandler.Debug($"Next firmware version cache update scheduled for {nextUpdateTime:yyyy-MM-dd HH:mm:ss} UTC (in {delayUntilNext.TotalHours:F1} hours)");
                        // Stopping during the wait breaks out of the loop, so finally logs the end
                        // without going through the error handler.
                        try { await Task.Delay(delayUntilNext, stoppingToken); }
                        catch (TaskCanceledException) { break; }
                    }

                    if (!stoppingToken.IsCancellationRequested)
                    {
                        _logHandler.Information("Scheduled firmware version cache update starting...");
                        await RefreshCacheWithRetryAsync(stoppingToken);
                    }
                }
            }
            catch (Exception ex)
            {
                _logHandler.Error($"Firmware version cache service error: " + ex.Message);
            }
            finally
            {
                _logHandler.Debug("Service ended.");
            }
        }

        private async Task RefreshCacheWithRetryAsync(CancellationToken stoppingToken)
        {
            // After attempt n the wait is about retryDelaySeconds[n - 1] ±15%: 10 s, 60 s, 300 s,
            // then 900 s; no wait follows the fifth and last attempt.
            int[] retryDelaySeconds = new[] { 10, 60, 300, 900, 3600 };
            int maxRetries = retryDelaySeconds.Length;
            Exception lastException = null;

            int attempt = 1;
            while (attempt <= maxRetries)
            {
                try
                {
                    // A new client is created for every attempt and disposed when that attempt's
                    // scope ends, on success or failure.
                    using var httpClient = _firmwareVersionsInfo.CreateHttpClientWithProxy();
                    await _firmwareVersionsInfo.RefreshCacheAsync(httpClient, stoppingToken);
                    return; // Success case
                }
                catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
                {
                    // The when-filter leaves failures after stopping is requested uncaught here;
                    // they propagate to ExecuteAsync, whose catch logs them.
                    lastException = ex;
                    _logHandler.Warning($"Firmware version cache refresh attempt {attempt}/{maxRetries} failed: {ex.Message}");

                    // A non-transient failure, such as a 404 or a parsing error, ends this refresh
                    // at once without the final error log.
                    if (!IsTransientError(ex))
                    {
                        _logHandler.Warning("Non-transient error detected (" + ex.GetType().Name + "), not retrying.");
                        // Gives up this refresh; the daily schedule goes on.
                        return;
                    }

                    if (attempt < maxRetries)
                    {
                        // Example: after attempt 2 the 60 s base with multiplier 0.15 gives a
                        // delay between 51 and 69 seconds.
                        double delaySec = ApplyJitter(retryDelaySeconds[attempt - 1], 0.15);
                        _logHandler.Debug($"Retrying in {delaySec:F1} second(s)...");
                        try { await Task.Delay(TimeSpan.FromSeconds(delaySec), stoppingToken); }
                        catch (TaskCanceledException) { break; }
                    }
                }
                attempt++;
            }

            _logHandler.Error("Firmware version cache refresh failed after all retry attempts: " + lastException?.GetType().Name + ": " + lastException?.Message);
        }

        /// <summary>
        /// Returns at once; the refresh runs on the thread pool with no retries and no cancellation
        /// token, and its failures are only logged as warnings.
        /// </summary>
        public void TriggerImmediateRefresh()
        {
            // Prevent concurrent refresh attempts
            if (Interlocked.CompareExchange(ref _immediateRefreshInProgress, 1, 0) != 0)
            {
                // Reached when CompareExchange returned 1, meaning an earlier immediate refresh
                // has not yet reset the flag.
                _logHandler.Debug("Immediate refresh already in progress, skipping.");
                return;
            }

            _ = Task.Run(async () =>
            {
                try
                {
                    _logHandler.Debug("Immediate firmware version cache refresh triggered.");
                    using var httpClient = _firmwareVersionsInfo.CreateHttpClientWithProxy();
                    await _firmwareVersionsInfo.RefreshCacheAsync(httpClient);
                }
                catch (Exception ex)
                {
                    _logHandler.Warning("Immediate firmware version cache refresh failed: " + ex.Message);
                }
                finally
                {
                    // Reset in finally so that a failed refresh still allows the next trigger.
                    Interlocked.Exchange(ref _immediateRefreshInProgress, 0);
                }
            });
        }

        public DateTime CalcNextCacheUpdateTime()
        {
            DateTime now = DateTime.UtcNow;

            // Schedule jittered fetch time in the range AroundMidnight - 120min to AroundMidnight + 120min
            DateTime tomorrow = now.Date.AddDays(1);
            // Random.Next excludes its upper bound, so the offset ranges from -120 to 119 minutes
            // around the next UTC midnight.
            int jitterMinutes = _random.Next(-DailyFetchJitterHours * 60, DailyFetchJitterHours * 60);
            // Example: at 13:00 UTC an offset of -45 gives 23:15 today, while +30 gives 00:30
            // tomorrow.
            DateTime nextUtc = tomorrow.AddMinutes(jitterMinutes);

            // If somehow midnight already passed (shouldn't since delay ran to scheduled time), push to next day
            if (nextUtc <= now)
            {
                // Example: at 23:30 with an offset of -45 the target 23:15 has already passed, so
                // it moves to 23:15 on the following day.
                nextUtc = nextUtc.AddDays(1);
            }
            return nextUtc;
        }

        public double ApplyJitter(int baseDelaySeconds, double multiplier)
        {
            multiplier = Math.Abs(multiplier);
            // The factor lies in [1 - m, 1 + m), so m = 0.15 turns a 10 s base into 8.5 to 11.5 s;
            // for m above 1 the lower end is clamped to 0 while the width stays 2m.
            double factor = Math.Max(1.0 - multiplier, 0.0) + (_random.NextDouble() * (multiplier * 2.0));
            return baseDelaySeconds * factor;
        }

        private static bool IsTransientError(Exception ex)
        {
            // Retry on network-related exceptions
            if (ex is HttpRequestException httpEx)
            {
                // Only retry on 5xx, 408, 429 or no status code (network failure)
                if (httpEx.StatusCode.HasValue)
                {
                    // Example: 503 and 429 count as transient, while 404 and 401 do not.
                    int code = (int)httpEx.StatusCode.Value;
                    return code >= 500 || code == 408 || code == 429;
                }
                return true; // Network error without status code
            }

            // Timeouts are transient, also HttpClient's, which come as a cancellation
            if (ex is TimeoutException || ex.InnerException is TimeoutException)
                return true;

            // Other exceptions (other cancellation, file I/O, parsing, etc.) are probably not transient
            return false;
        }
    }
}
