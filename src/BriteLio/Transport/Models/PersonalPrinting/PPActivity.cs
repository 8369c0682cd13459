namespace BriteLio.Transport.Models.PersonalPrinting;

/// <summary>
/// What the device's personal printing service has recorded, oldest entry first.
/// </summary>
public class PPActivity : ModelBase
{
    public PPActivityEntry[] Entries { get; set; } = new PPActivityEntry[0];
}
