namespace BriteLio.Transport.Models.PersonalPrinting.RequestModel;

/// <summary>
/// The personal printing mapping: servers and their certificate, card readers and the
/// pull-printing address.
/// </summary>
public class PPRequestModel : ModelBase
{
    public PersonalPrintingSection PersonalPrinting { get; set; } = new PersonalPrintingSection();
    public PPReader[] Readers { get; set; } = new PPReader[0];
    public PullPrintingConfig PullPrinting { get; set; } = new PullPrintingConfig();
}
