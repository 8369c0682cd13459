using BriteLio.Common.Hosting;

namespace BriteLio.Config.Hosting;

/// <summary>
/// The device the service runs on: its file system, its shell and its environment.
/// </summary>
public interface IHost
{
    IFileSystem FileSystem { get; }
    IShell Shell { get; }
    /// <summary>The folder that holds the stored configuration.</summary>
    string DataPath { get; }
    string GetEnvironmentHttpProxy();
}
