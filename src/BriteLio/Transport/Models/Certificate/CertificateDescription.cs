namespace BriteLio.Transport.Models.Certificate;

/// <summary>
/// One stored certificate as the UI shows it; it is named everywhere by its SHA-1 thumbprint.
/// </summary>
public class CertificateDescription : ModelBase
{
    public string Thumbprint { get; set; }
    public bool HasPrivateKey { get; set; }
    public string Subject { get; set; }
    public string Issuer { get; set; }
    public DateTime NotBefore { get; set; }
    public DateTime NotAfter { get; set; }
}
