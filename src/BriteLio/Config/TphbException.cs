using BriteLio.Transport.Translation;

namespace BriteLio.Config;

/// <summary>
/// An error the client is told about by its translation key, on a field ("general" when none).
/// </summary>
public class TphbException : Exception
{
    public TphbException(TranslationKey key)
        : this(key, "general")
    {
    }

    public TphbException(TranslationKey key, string field)
        : base(key.ToString())
    {
        Key = key;
        Field = field;
    }

    public TranslationKey Key { get; }
    public string Field { get; }
}
