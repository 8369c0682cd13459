using System.Security.Cryptography.X509Certificates;

namespace BriteLio.Common.Certificates;

/// <summary>
/// The stored certificates, one per thumbprint.
/// </summary>
public interface ICertificateStore
{
    IEnumerable<StoredCertificate> List();
    void Add(X509Certificate2 certificate);
    void Remove(string fingerprint);
    /// <summary>The file that holds the certificate (and its key) of this fingerprint.</summary>
    string FileOf(string fingerprint);
}
