using System.Security.Cryptography.X509Certificates;

namespace BriteLio.Common.Certificates;

public class StoredCertificate
{
    /// <summary>The SHA-1 thumbprint in upper-case hex.</summary>
    public string Fingerprint { get; set; }
    public bool HasPrivateKey { get; set; }
    public X509Certificate2 Certificate { get; set; }
}
