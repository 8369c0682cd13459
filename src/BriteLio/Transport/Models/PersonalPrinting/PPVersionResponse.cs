namespace BriteLio.Transport.Models.PersonalPrinting;

/// <summary>
/// The answers of the personal printing servers to the version call, one per server asked.
/// </summary>
public class PPVersionResponse : ModelBase
{
    public PPServerVersion[] Servers { get; set; } = new PPServerVersion[0];
}
