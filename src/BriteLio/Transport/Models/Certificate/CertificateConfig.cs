namespace BriteLio.Transport.Models.Certificate;

/// <summary>
/// The stored certificates; a list posted back names the ones to keep.
/// </summary>
public class CertificateConfig : ModelBase
{
    public IEnumerable<CertificateDescription> DescCertificates { get; set; } = Array.Empty<CertificateDescription>();
}
