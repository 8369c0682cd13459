using BriteLio.Common.Hosting;

namespace BriteLio.Config.Hosting;

public class Host : IHost
{
    public Host(IFileSystem fileSystem, IShell shell)
    {
        FileSystem = fileSystem;
        Shell = shell;
    }

    public IFileSystem FileSystem { get; }
    public IShell Shell { get; }

    public string GetEnvironmentHttpProxy()
    {
        return Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
    }
}
