namespace BriteLio.Config.Hosting;

/// <summary>
/// Reads the device's IPP proxies for universal print: the running processes and their service files.
/// </summary>
public interface IMupShellInteractor
{
    IEnumerable<string> GetIppProxyProcesses();
    /// <summary>The names of the proxy service files.</summary>
    IEnumerable<string> GetIppProxyServiceFiles();
}
