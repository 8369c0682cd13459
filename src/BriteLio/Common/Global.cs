namespace BriteLio.Common;

public static class Global
{
    /// <summary>The theme the service runs under, set at start from the settings.</summary>
    public static Theme THEME { get; set; }
}
