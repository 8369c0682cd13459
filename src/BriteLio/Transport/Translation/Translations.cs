using Newtonsoft.Json;

namespace BriteLio.Transport.Translation;

/// <summary>
/// The translation tables that ship with the service, one JSON file per language in the
/// "Translation" folder beside the program. An unknown language gets the default language's table.
/// </summary>
public class Translations
{
    public const string DefaultLanguage = "en";
    private readonly Dictionary<string, Dictionary<string, string>> _tables;

    public Translations()
    {
        var folder = Path.Combine(AppContext.BaseDirectory, "Translation");
        _tables = (Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : Array.Empty<string>())
            .ToDictionary(
                file => Path.GetFileNameWithoutExtension(file),
                file => JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)),
                StringComparer.OrdinalIgnoreCase);
        Languages = _tables.Keys.OrderBy(language => language, StringComparer.Ordinal).ToArray();
    }

    /// <summary>Applied to a copy of a table before it is handed out, e.g. to fill in placeholders.</summary>
    public Action<Dictionary<string, string>> TranslationFilter { get; set; }

    public string[] Languages { get; }

    /// <summary>The table of a language as a JSON object.</summary>
    public string GetTranslations(string language)
    {
        if (language == null || !_tables.TryGetValue(language, out var table))
            table = _tables.GetValueOrDefault(DefaultLanguage) ?? new Dictionary<string, string>();
        var copy = new Dictionary<string, string>(table);
        TranslationFilter?.Invoke(copy);
        return JsonConvert.SerializeObject(copy);
    }
}
