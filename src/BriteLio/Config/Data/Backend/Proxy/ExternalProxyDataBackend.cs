using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Backend.Proxy;

/// <summary>
/// Applies the proxy to the environment the device's tools read (settings.EnvironmentFilePath,
/// /etc/environment on the appliance): its http_proxy and https_proxy lines are replaced, other
/// lines are kept. It takes effect for the device's services at the next start.
/// </summary>
public class ExternalProxyDataBackend : IExternalProxyDataBackend
{
    private static readonly string[] Keys = { "http_proxy", "https_proxy" };
    private readonly IHost _host;
    private readonly ISettings _settings;

    public ExternalProxyDataBackend(IHost host, ISettings settings)
    {
        _host = host;
        _settings = settings;
    }

    public void SaveData(ProxyConfig data)
    {
        var path = _settings.EnvironmentFilePath;
        var lines = (_host.FileSystem.ReadAllText(path) ?? "")
            .Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Where(line => !Keys.Any(key => line.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase)))
            .ToList();
        if (!string.IsNullOrEmpty(data.Url))
            lines.AddRange(Keys.Select(key => $"{key}=\"{data.Url}\""));
        _host.FileSystem.WriteAllText(path, string.Join("\n", lines) + "\n");
    }
}
