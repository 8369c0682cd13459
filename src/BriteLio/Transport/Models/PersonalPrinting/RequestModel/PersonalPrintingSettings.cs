namespace BriteLio.Transport.Models.PersonalPrinting.RequestModel;

public class PersonalPrintingSettings : ModelBase
{
    /// <summary>Fingerprint of the stored root certificate the servers' certificates come from; null for none.</summary>
    public string CertificateThumbprint { get; set; }
}
