using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BriteLio.Common.Certificates;

/// <summary>
/// Imports certificate files into the store; keeps a PKCS#12 file that needs a password in a
/// folder of unconfirmed entries, each named by the time of its upload so the oldest lists first.
/// </summary>
public class CertificateLoader : ICertificateLoader
{
    private const string Extension = ".p12";
    private readonly object _lock = new object();
    private readonly string _unconfirmedFolder;

    public CertificateLoader(ICertificateStore store, string unconfirmedFolder)
    {
        Store = store;
        _unconfirmedFolder = unconfirmedFolder;
    }

    public ICertificateStore Store { get; }

    public CertificateImportResult Import(byte[] data)
    {
        // A PEM or DER certificate opens without a password: it is stored at once. Anything that
        // is neither that nor PKCS#12 throws here.
        if (X509Certificate2.GetCertContentType(data) != X509ContentType.Pkcs12)
            return Add(new X509Certificate2Collection(X509CertificateLoader.LoadCertificate(data)), Array.Empty<string>());
        lock (_lock)
        {
            Directory.CreateDirectory(_unconfirmedFolder);
            var id = DateTime.UtcNow.Ticks.ToString("D19");
            while (File.Exists(FileOf(id)))
                id = (long.Parse(id) + 1).ToString("D19");
            File.WriteAllBytes(FileOf(id), data);
            return Import(id, null);
        }
    }

    public CertificateImportResult Import(string unconfirmedId, string password)
    {
        lock (_lock)
        {
            X509Certificate2Collection certificates;
            try
            {
                certificates = X509CertificateLoader.LoadPkcs12Collection(File.ReadAllBytes(FileOf(unconfirmedId)), password, X509KeyStorageFlags.Exportable);
            }
            catch (CryptographicException)
            {
                // Wrong or missing password: the entry stays for another attempt.
                return new CertificateImportResult();
            }
            return Add(certificates, new[] { unconfirmedId });
        }
    }

    /// <summary>Stores the certificates not stored yet; a duplicate when there is none.</summary>
    private CertificateImportResult Add(X509Certificate2Collection certificates, string[] ids)
    {
        lock (_lock)
        {
            var stored = Store.List().Select(c => c.Fingerprint).ToHashSet();
            var added = certificates.Where(c => !stored.Contains(c.Thumbprint)).ToArray();
            foreach (var certificate in added)
                Store.Add(certificate);
            return new CertificateImportResult { IsSuccess = true, IsDuplicate = added.Length == 0, Ids = ids };
        }
    }

    public IEnumerable<string> ListUnconfirmed()
    {
        if (!Directory.Exists(_unconfirmedFolder))
            return Array.Empty<string>();
        return Directory.GetFiles(_unconfirmedFolder, "*" + Extension)
            .Select(Path.GetFileNameWithoutExtension)
            .OrderBy(id => id, StringComparer.Ordinal)
            .ToArray();
    }

    public void Delete(IEnumerable<string> ids)
    {
        lock (_lock)
        {
            foreach (var id in ids)
                File.Delete(FileOf(id));
        }
    }

    private string FileOf(string id)
    {
        return Path.Combine(_unconfirmedFolder, Path.GetFileName(id) + Extension);
    }
}
