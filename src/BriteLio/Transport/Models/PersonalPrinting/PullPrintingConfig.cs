namespace BriteLio.Transport.Models.PersonalPrinting;

public class PullPrintingConfig : ModelBase
{
    /// <summary>The pull-printing address.</summary>
    public string Uri { get; set; }
}
