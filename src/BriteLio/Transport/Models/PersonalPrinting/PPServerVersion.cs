namespace BriteLio.Transport.Models.PersonalPrinting;

/// <summary>
/// One server's version and activation state. A server that does not answer has no Version
/// and is not Activated.
/// </summary>
public class PPServerVersion : ModelBase
{
    public string Url { get; set; }
    public string Version { get; set; }
    public bool Activated { get; set; }
}
