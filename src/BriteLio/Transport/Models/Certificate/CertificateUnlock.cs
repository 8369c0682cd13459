/*
 * Carries a single password string as an API model.
 */
namespace BriteLio.Transport.Models.Certificate;

public class CertificateUnlock : ModelBase
{
    public string Password { get; set; }
}
