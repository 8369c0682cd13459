namespace BriteLio.Transport.Models.PersonalPrinting;

/// <summary>
/// One line of the personal printing service's activity record.
/// </summary>
public class PPActivityEntry : ModelBase
{
    public DateTime Time { get; set; }
    public string Reader { get; set; }
    public string Message { get; set; }
}
