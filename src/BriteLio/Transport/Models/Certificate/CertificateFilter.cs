/*
 * Holds one flag matching CertificateDescription's HasPrivateKey field.
 */
namespace BriteLio.Transport.Models.Certificate;

public class CertificateFilter : ModelBase
{
    public bool HasPrivateKey { get; set; }
}
