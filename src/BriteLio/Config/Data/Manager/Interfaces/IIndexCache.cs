namespace BriteLio.Config.Data.Manager.Interfaces;

/// <summary>
/// Keeps the UI's index page, read once, with its static file paths pointing at one UI version.
/// </summary>
public interface IIndexCache
{
    string GetIndex(string webRootPath, string uiVersion);
}
