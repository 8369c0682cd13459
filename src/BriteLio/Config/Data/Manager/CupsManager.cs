using BriteLio.Config.Data.Backend.Mup;

namespace BriteLio.Config.Data.Manager;

/// <summary>
/// Answers from the CUPS server's own lists.
/// </summary>
public class CupsManager : ICupsManager
{
    private readonly ICupsBackend _cups;

    public CupsManager(ICupsBackend cups)
    {
        _cups = cups;
    }

    /// <summary>
    /// The make-and-model names of the installed drivers whose vendor contains manufacturer and
    /// whose name contains model (case-insensitive; an empty filter matches all).
    /// </summary>
    public List<string> GetSupportedModels(string model, string manufacturer)
    {
        return _cups.GetModels()
            .Where(m => Contains(m.Vendor, manufacturer) && Contains(m.Model, model))
            .Select(m => m.Model)
            .Distinct()
            .ToList();
    }

    public List<string> GetPrinters()
    {
        return _cups.GetPrinters();
    }

    public List<string> GetJobs(int? state)
    {
        return _cups.GetJobs(state);
    }

    private static bool Contains(string text, string part)
    {
        return string.IsNullOrWhiteSpace(part) || (text ?? string.Empty).Contains(part.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
