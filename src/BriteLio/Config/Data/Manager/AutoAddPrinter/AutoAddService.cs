/*
 * Runs AutoAddManager rounds on a background task. Start launches the loop only if none is
 * running, and Stop cancels its token and forgets it so a later Start can launch a fresh loop. The
 * loop alternates a round with a wait of the interval. _gate serializes Start and Stop on
 * _running.
 */
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;

namespace BriteLio.Config.Data.Manager.AutoAddPrinter;

/// <summary>
/// Runs a round of automatic adding at once and then every AutoAddIntervalSeconds until stopped.
/// </summary>
public class AutoAddService : IAutoAddService, IDisposable
{
    private readonly IAutoAddManager _manager;
    private readonly TimeSpan _interval;
    private readonly ILogHandler _log;
    private readonly object _gate = new object();
    private CancellationTokenSource _running;

    public AutoAddService(IAutoAddManager manager, ISettings settings, ILogService logService)
    {
        _manager = manager;
        // A setting of zero or less falls back to 60 seconds; for example, 0 gives a one-minute
        // wait.
        _interval = TimeSpan.FromSeconds(settings.AutoAddIntervalSeconds > 0 ? settings.AutoAddIntervalSeconds : 60);
        _log = logService.GetHandler(this);
    }

    public void Start()
    {
        lock (_gate)
        {
            // A second Start while a loop is running does nothing.
            if (_running != null)
                return;
            _running = new CancellationTokenSource();
            var token = _running.Token;
            Task.Run(() => Run(token), token);
        }
    }

    public void Stop()
    {
        lock (_gate)
        {
            // The old loop sees the cancellation at its next check or during its delay; a round
            // already in progress finishes first.
            _running?.Cancel();
            _running = null;
        }
    }

    public void StartIfActive()
    {
        if (_manager.IsActive)
            Start();
    }

    public void Dispose()
    {
        Stop();
    }

    private async Task Run(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                // Errors from a round are logged and the loop goes on, so one failed broadcast
                // does not end automatic adding.
                var added = _manager.AddDiscoveredPrinters();
                if (added > 0)
                    _log.Information($"Automatic adding added {added} printer(s).");
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            try
            {
                await Task.Delay(_interval, token);
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the wait ends the loop without logging anything.
                return;
            }
        }
    }
}
