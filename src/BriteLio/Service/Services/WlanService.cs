using Microsoft.Extensions.Hosting;
using BriteLio.Common.Hosting;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Backend.Network;
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Service.Services
{
    /// <summary>
    /// Service for managing WLAN (Wi-Fi) connectivity and access point operation
    /// </summary>
    /// <remarks>
    /// This service runs in the background and performs the following key functions:
    /// - Restores WLAN radio state on system startup according to saved configuration
    /// - Monitors and manages access point lifecycle with configurable timeout
    /// - Handles graceful shutdown scenarios including cancellation and timeout
    /// 
    /// The service is designed to start once per system startup and will not restart
    /// the WLAN radio if it's already running, at least as long, as the saved configuration
    /// shows the correct state.
    /// </remarks>
    public class WlanService : BackgroundService
    {
        // -- Constants --
        private const int ApAlternativeConnectionCheckPollingIntervalSeconds = 30;
        private const int ApInitialWaitForAlternativeConnectionSeconds = 10;
        /// <summary>
        /// The file is in /dev/shm, which is cleared on reboot, so its absence means the first run
        /// since boot.
        /// </summary>
        private const string MarkerFilePath = "/dev/shm/.BriteLio.WlanServiceFirstTime.marker";

        // -- Readonly Fields --
        private readonly IInternalWlanBackend _internalBackend;
        private readonly IExternalWlanBackend _externalBackend;
        private readonly ISettings _settings;
        private readonly IFileSystem _fileSystem;
        private readonly ILogHandler _logHandler;

        // -- Constructors --
        public WlanService(
            IInternalWlanBackend internalBackend,
            IExternalWlanBackend externalBackend,
            ISettings settings,
            IFileSystem fileSystem,
            ILogService logService)
        {
            if (logService == null)
                throw new ArgumentNullException(nameof(logService));
            _internalBackend = internalBackend ?? throw new ArgumentNullException(nameof(internalBackend));
            _externalBackend = externalBackend ?? throw new ArgumentNullException(nameof(externalBackend));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _logHandler = logService.GetHandler<WlanService>(this);
        }

        // -- Methods --
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                _logHandler.Debug("Starting service...");

                // Control whether to continue with this call or abort excecution.
                if (!IsFirstCallSinceSystemStartup()) 
                {
                    _logHandler.Warning("Not first time since system startup. Terminating.");
                    return;
                }

                // Access data using the backend.
                var config = _internalBackend.LoadData() ?? new WlanConfig();

                _logHandler.Information("Wlan radio is " + (config.RadioEnabled ? "ON" : "OFF") + ".");

                if(!config.RadioEnabled)
                {
                    if(config.ApEnabled)
                        _logHandler.Information("Not enabling access point.");
                    try
                    {
                        // Passes false here, turning the radio off.
                        _externalBackend.RadioEnabled(config.RadioEnabled);
                    }
                    catch(Exception exception)
                    {
                        _logHandler.Error("Error disabling wlan radio: " + exception.GetType().Name + ": " + exception.Message);
                    }
                }
                else
                {
                    if(config.ApEnabled)
                    {
                        _logHandler.Information("Wlan access point on startup is enabled.");

                        // With a client network configured, gives it a short time to connect
                        // before deciding the AP is needed.
                        if(!String.IsNullOrWhiteSpace(config.SSID) || !String.IsNullOrWhiteSpace(config.BSSID))
                        {
                            if(!HasWiFiOrEthernetNetworkConnection()) {
                                // Wait some time to let a possible networking connection be established after startup
                                await Task.Delay(TimeSpan.FromSeconds(ApInitialWaitForAlternativeConnectionSeconds), stoppingToken);
                            }
                        }

                        // Checked again after the wait; any existing connection means no AP.
                        if (HasWiFiOrEthernetNetworkConnection())
                        {
                            _logHandler.Information("Alternative network connection detected. Not enabling access point.");
                        }
                        else
                        {
                            try
                            {
                                // A failure is only logged; the lifetime wait still runs and the
                                // AP is disabled at the end.
                                _externalBackend.ApEnable();
                            }
                            catch(Exception exception)
                            {
                                _logHandler.Error("Error enabling the access point: " + exception.GetType().Name + ": " + exception.Message);
                            }

                            // Delay AP shutdown
                            await DelayAccessPointDisablingAsync(stoppingToken);
                        }
                    }
                    else
                    {
                        _logHandler.Information("Wlan access point on startup is disabled.");
                    }
                }
            }
            catch (Exception exception)
            {
                _logHandler.Error("Wlan service failed unexpectedly: " + exception.GetType().Name + ": " + exception.Message);
            }

            try
            {
                // Reached on every path, even skipped, failed or cancelled ones, so the AP never
                // outlives this method; the first-run check returns early and skips it.
                _externalBackend.ApDisable();
            }
            catch(Exception exception)
            {
                _logHandler.Error("Error disabling the access point: " + exception.GetType().Name + ": " + exception.Message);
            }
            _logHandler.Debug("Service ended.");
        }

        /// <summary>
        /// Delays access point disabling until either an alternative network connection is established or the configured timeout elapses.
        /// </summary>
        /// <param name="stoppingToken">Cancellation token to abort the delay</param>
        /// <remarks>
        /// This method monitors for alternative WiFi/Ethernet connections and disables the access point when:
        /// - An alternative network connection is established and there is no AP client, OR
        /// - The configured lifetime timeout is reached
        /// 
        /// The access point is disabled by the calling method after this method returns,
        /// regardless of how this method exits.
        /// </remarks>
        private async Task DelayAccessPointDisablingAsync(CancellationToken stoppingToken)
        {
            _logHandler.Information($"Will disable wlan access point when no longer needed or after a maximum of {_settings.WlanAccessPointLifetimeMinutes} minutes.");

            using CancellationTokenSource cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);

            Task monitorTask = null;
            Task timeoutTask = null;

            try
            {
                // Both tasks share the linked token, so cancelling it stops whichever one is still
                // running.
                monitorTask = MonitorNetworkConnectionsAsync(cancellationTokenSource.Token);
                // The lifetime setting is in minutes; the AP is shut down after it expires even if
                // clients are connected.
                timeoutTask = Task.Delay(TimeSpan.FromMinutes(_settings.WlanAccessPointLifetimeMinutes), cancellationTokenSource.Token);

                Task completedTask = await Task.WhenAny(monitorTask, timeoutTask);
                // Awaiting the finished task rethrows its exception or cancellation into the
                // handlers below.
                await completedTask; // Handle exceptions

                if (completedTask == timeoutTask)
                {
                    _logHandler.Information($"{_settings.WlanAccessPointLifetimeMinutes} minutes have elapsed. Will unconditionally disable wlan access point...");
                }
                // If alternative connection was established, return normally to proceed with AP shutdown
            }
            catch (OperationCanceledException)
            {
                _logHandler.Debug("Service was canceled.");
                // Continue with AP shutdown even when cancelled
            }
            catch (Exception exception)
            {
                _logHandler.Error($"Error delaying AP shutdown: {exception.GetType().Name}: {exception.Message}");
                // Continue with AP shutdown despite error
            }
            finally
            {
                // Ensure proper cleanup of tasks
                await WaitForTasksWithCleanupAsync(new[] { monitorTask, timeoutTask }, cancellationTokenSource);
            }
        }

        private async Task MonitorNetworkConnectionsAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // The AP is released only when another network exists and no client is using the
                // AP.
                if (HasWiFiOrEthernetNetworkConnection()
                    && CountClientsConnectedToAccessPoint() == 0)
                {
                    _logHandler.Information("Alternative network connection detected and no AP clients are connected. Will disable access point...");
                    break;
                }

                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(ApAlternativeConnectionCheckPollingIntervalSeconds), stoppingToken);
                }
                catch (OperationCanceledException)
                {
                    // Task was cancelled, exit monitoring
                    break;
                }
            }
        }

        private bool HasWiFiOrEthernetNetworkConnection()
        {
            try
            {
                return _externalBackend.HasWiFiOrEthernetNetworkConnection();
            }
            catch (Exception exception)
            {
                _logHandler.Warning("Failed to check if there are alternative network connections: " + exception.GetType().Name + ": " + exception.Message);
                // Assume no alternative connection on error
                return false;
            }
        }
        
        private int CountClientsConnectedToAccessPoint()
        {
            try
            {
                return _externalBackend.CountClientsConnectedToAccessPoint();
            }
            catch (Exception exception)
            {
                _logHandler.Warning("Failed to count clients that are connected to the access point: " + exception.GetType().Name + ": " + exception.Message);
                // Assume 1 AP client (Myself) on error
                return 1;
            }
        }

        private async Task WaitForTasksWithCleanupAsync(IEnumerable<Task> tasks, CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                // Cancels the task still running; the finished one ignores it.
                cancellationTokenSource.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // Source was already disposed, ignore this exception
                _logHandler.Debug("CancellationTokenSource was already disposed during cleanup.");
            }

            // Entries may be null if the first task start threw before the second was created.
            foreach (var task in tasks)
            {
                if (task != null)
                {
                    try
                    {
                        await task;
                    }
                    catch (OperationCanceledException)
                    {
                        // Expected when cancelling
                    }
                    catch (Exception exception)
                    {
                        _logHandler.Warning($"Ignoring error during task cleanup: {exception.GetType().Name}: {exception.Message}");
                    }
                }
            }
        }

        private bool IsFirstCallSinceSystemStartup()
        {
            if(_fileSystem.FileExists(MarkerFilePath))
                return false;

            try
            {
                _fileSystem.WriteAllText(MarkerFilePath, String.Empty);
                // 0x1A4 is octal 644: the owner can read and write, others only read.
                _fileSystem.Chmod(MarkerFilePath, 0x1A4);
            }
            catch (Exception exception)
            {
                _logHandler.Error($"Failed to create marker file '{MarkerFilePath}': {exception.Message}");
            }
            // If the marker cannot be created this returns false, so the service does nothing
            // rather than risk running again.
            return _fileSystem.FileExists(MarkerFilePath);
        }
    }
}
