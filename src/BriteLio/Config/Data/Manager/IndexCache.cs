/*
 * Reads index.html from the web root once and swaps the version placeholder for the given UI
 * version.
 */
using BriteLio.Config.Data.Manager.Interfaces;

namespace BriteLio.Config.Data.Manager;

public class IndexCache : IIndexCache
{
    private const string VersionPlaceholder = "{{UI_VERSION}}";
    private string _index;

    public string GetIndex(string webRootPath, string uiVersion)
    {
        // Only the first call's path and version take effect; later calls return that cached text
        // whatever they pass.
        return _index ??= File.ReadAllText(Path.Combine(webRootPath, "index.html")).Replace(VersionPlaceholder, uiVersion);
    }
}
