namespace BriteLio.Common;

/// <summary>
/// Reads an IEEE-1284 device id ("MFG:HP;MDL:LaserJet 400;SN:X1;").
/// </summary>
public static class PnpId
{
    private static readonly Dictionary<string, string[]> Keys = new()
    {
        ["MFG"] = new[] { "MFG", "MANUFACTURER" },
        ["MDL"] = new[] { "MDL", "MODEL" },
        ["SN"] = new[] { "SN", "SERN", "SERIALNUMBER" },
    };

    /// <summary>The value of MFG, MDL or SN (or their long names); null when missing.</summary>
    public static string Get(string deviceId, string key)
    {
        var names = Keys.GetValueOrDefault(key) ?? new[] { key };
        var value = (deviceId ?? string.Empty).Split(';')
            .Select(field => field.Split(':', 2))
            .Where(pair => pair.Length == 2 && names.Contains(pair[0].Trim().ToUpperInvariant()))
            .Select(pair => pair[1].Trim())
            .FirstOrDefault();
        return string.IsNullOrEmpty(value) ? null : value;
    }

    /// <summary>True when both ids name the same manufacturer and model.</summary>
    public static bool SameModel(string a, string b)
    {
        var model = Get(a, "MDL");
        return model != null
               && string.Equals(model, Get(b, "MDL"), StringComparison.OrdinalIgnoreCase)
               && string.Equals(Get(a, "MFG") ?? string.Empty, Get(b, "MFG") ?? string.Empty, StringComparison.OrdinalIgnoreCase);
    }
}
