namespace BriteLio.Transport.Models.PersonalPrinting.RequestModel;

public class PersonalPrintingSection : ModelBase
{
    /// <summary>Base addresses of the personal printing servers.</summary>
    public string[] Servers { get; set; } = new string[0];
    public PersonalPrintingSettings Settings { get; set; } = new PersonalPrintingSettings();
}
