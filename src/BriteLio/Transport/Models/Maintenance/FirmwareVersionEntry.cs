namespace BriteLio.Transport.Models.Maintenance;

/// <summary>
/// One firmware release in the versions list of the update server.
/// </summary>
public class FirmwareVersionEntry : ModelBase
{
    public string Version { get; set; }
    public string DownloadUrl { get; set; }
    /// <summary>The themes (product variants) the image is built for; empty means every one.</summary>
    public List<string> Themes { get; set; } = new List<string>();
}
