using System.Runtime.CompilerServices;
using BriteLio.Common.Certificates;
using BriteLio.Transport.Models.Certificate;

namespace BriteLio.Config.Data.Backend.Certificate;

public class ExternCertificateBackend : IExternCertificateBackend
{
    /// <summary>The lists LoadData handed out: saved back unchanged, they remove nothing.</summary>
    private static readonly ConditionalWeakTable<CertificateConfig, object> Loaded = new();
    private readonly ICertificateLoader _loader;

    public ExternCertificateBackend(ICertificateLoader loader)
    {
        _loader = loader;
    }

    public CertificateConfig LoadData()
    {
        var config = new CertificateConfig
        {
            DescCertificates = _loader.Store.List().Select(stored => new CertificateDescription
            {
                Thumbprint = stored.Fingerprint,
                HasPrivateKey = stored.HasPrivateKey,
                Subject = stored.Certificate.Subject,
                Issuer = stored.Certificate.Issuer,
                NotBefore = stored.Certificate.NotBefore.ToUniversalTime(),
                NotAfter = stored.Certificate.NotAfter.ToUniversalTime(),
            }).ToArray()
        };
        Loaded.Add(config, null);
        return config;
    }

    public void SaveData(CertificateConfig data)
    {
        // No list given, or the loaded one saved back with another part of the service
        // configuration (a certificate stored meanwhile must stay): nothing to remove.
        if (data?.DescCertificates == null || Loaded.TryGetValue(data, out _))
            return;
        var keep = data.DescCertificates.Select(d => d.Thumbprint).ToHashSet();
        foreach (var stored in _loader.Store.List().Where(s => !keep.Contains(s.Fingerprint)))
            _loader.Store.Remove(stored.Fingerprint);
    }
}
