namespace BriteLio.Transport.Models.Maintenance;

/// <summary>
/// The system status the UI reads before it signs in.
/// </summary>
public class SystemStatus : ModelBase
{
    /// <summary>The UI version the index page uses; a request with another UI version is refused.</summary>
    public string Frontend { get; set; }
    public bool IsRestarting { get; set; }
}
