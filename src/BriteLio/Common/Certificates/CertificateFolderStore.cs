using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BriteLio.Common.Certificates;

/// <summary>
/// Keeps each certificate as a PEM file named after its thumbprint in one folder; the file also
/// holds the certificate's private key (PKCS#8) when it has one.
/// </summary>
public class CertificateFolderStore : ICertificateStore
{
    private const string KeyLabel = "PRIVATE KEY-----";
    private readonly string _folder;

    public CertificateFolderStore(string folder)
    {
        _folder = folder;
    }

    public IEnumerable<StoredCertificate> List()
    {
        if (!Directory.Exists(_folder))
            return Array.Empty<StoredCertificate>();
        return Directory.GetFiles(_folder, "*.pem").OrderBy(f => f, StringComparer.Ordinal).Select(file =>
        {
            var pem = File.ReadAllText(file);
            var certificate = X509Certificate2.CreateFromPem(pem);
            return new StoredCertificate
            {
                Fingerprint = certificate.Thumbprint,
                HasPrivateKey = pem.Contains(KeyLabel),
                Certificate = certificate,
            };
        }).ToArray();
    }

    public void Add(X509Certificate2 certificate)
    {
        Directory.CreateDirectory(_folder);
        var path = FileOf(certificate.Thumbprint);
        var pem = certificate.ExportCertificatePem() + "\n";
        if (certificate.HasPrivateKey)
        {
            AsymmetricAlgorithm key = (AsymmetricAlgorithm)certificate.GetRSAPrivateKey()
                ?? (AsymmetricAlgorithm)certificate.GetECDsaPrivateKey() ?? certificate.GetDSAPrivateKey();
            File.WriteAllText(path, string.Empty);
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            pem += key.ExportPkcs8PrivateKeyPem() + "\n";
        }
        File.WriteAllText(path, pem);
    }

    public void Remove(string fingerprint)
    {
        File.Delete(FileOf(fingerprint));
    }

    public string FileOf(string fingerprint)
    {
        return Path.Combine(_folder, Path.GetFileName(fingerprint) + ".pem");
    }
}
