namespace BriteLio.Transport.Models.Maintenance;

/// <summary>
/// The stored system settings; also the body of a firmware download, which reads DownloadUrl.
/// </summary>
public class SystemConfig : ModelBase
{
    /// <summary>The language the UI starts with before sign-in.</summary>
    public string Language { get; set; } = "en";
    public string DownloadUrl { get; set; } = "";
}
