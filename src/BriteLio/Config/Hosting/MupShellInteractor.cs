/*
 * Runs pgrep to list running ippproxy processes and lists the ippproxy-*.service unit files under
 * the configured folder. Both return plain strings and never throw on an empty result.
 */
namespace BriteLio.Config.Hosting;

public class MupShellInteractor : IMupShellInteractor
{
    private readonly IHost _host;
    private readonly ISettings _settings;

    public MupShellInteractor(IHost host, ISettings settings)
    {
        _host = host;
        _settings = settings;
    }

    public IEnumerable<string> GetIppProxyProcesses()
    {
        // pgrep answers 1 when no process matches.
        var result = _host.Shell.Run("pgrep -a ippproxy");
        // A null Output becomes an empty list. Otherwise each non-blank line is trimmed and
        // returned as one entry.
        return (result.Output ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    public IEnumerable<string> GetIppProxyServiceFiles()
    {
        if (!Directory.Exists(_settings.IppProxyServicePath))
            return Array.Empty<string>();
        // Only file names are returned, sorted with the default string comparer. A missing folder
        // gives an empty array instead.
        return Directory.GetFiles(_settings.IppProxyServicePath, "ippproxy-*.service").Select(Path.GetFileName).Order().ToList();
    }
}
