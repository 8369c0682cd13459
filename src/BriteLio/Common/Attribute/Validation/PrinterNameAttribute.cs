using System.ComponentModel.DataAnnotations;

namespace BriteLio.Common.Attribute.Validation;

/// <summary>
/// A printer (queue) name as CUPS accepts it: 1 to 127 printable characters, none of them a
/// space, '/', '\\' or '#'.
/// </summary>
public class PrinterNameAttribute : ValidationAttribute
{
    public const int MaxLength = 127;

    public PrinterNameAttribute() : base("ERROR_PRINTER_NAME")
    {
    }

    public override bool IsValid(object value)
    {
        return value is string name && name.Length is > 0 and <= MaxLength && name.All(Allowed);
    }

    /// <summary>A valid name made from any text: characters not allowed become '_'.</summary>
    public static string ToValidName(string text)
    {
        var name = new string((text ?? string.Empty).Select(c => Allowed(c) ? c : '_').Take(MaxLength).ToArray());
        return name.Length == 0 ? "Printer" : name;
    }

    private static bool Allowed(char c)
    {
        return !char.IsControl(c) && !char.IsWhiteSpace(c) && c != '/' && c != '\\' && c != '#';
    }
}
