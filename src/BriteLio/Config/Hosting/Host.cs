/*
 * Gives the service the device's file system, shell and data folder, and resolves the HTTP proxy.
 * The proxy written to the environment file takes precedence over the proxy this process
 * inherited.
 */
using BriteLio.Common.Hosting;

namespace BriteLio.Config.Hosting;

public class Host : IHost
{
    private readonly ISettings _settings;

    public Host(IFileSystem fileSystem, IShell shell, ISettings settings)
    {
        FileSystem = fileSystem;
        Shell = shell;
        _settings = settings;
    }

    public IFileSystem FileSystem { get; }
    public IShell Shell { get; }
    public string DataPath => _settings.DataPath;

    /// <summary>
    /// The proxy applied to the device's environment file, else the one this process was started with.
    /// </summary>
    public string GetEnvironmentHttpProxy()
    {
        // Takes the last http_proxy= line, matched without regard to case, and strips whitespace
        // and quotes, so http_proxy="X" gives X. A null path or null text reads as empty, so
        // nothing matches.
        var applied = (FileSystem.ReadAllText(_settings.EnvironmentFilePath ?? "") ?? "").Split('\n')
            .Where(line => line.StartsWith("http_proxy=", StringComparison.OrdinalIgnoreCase))
            .Select(line => line.Substring("http_proxy=".Length).Trim().Trim('"'))
            .LastOrDefault();
        // An http_proxy= line with no value gives an empty string, which still wins over the
        // process environment.
        if (applied != null)
            return applied;
        // Lower case is checked before upper case; the result is null when neither is set.
        return Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
    }
}
