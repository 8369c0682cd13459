using BriteLio.Transport.Models.Certificate;

namespace BriteLio.Config.Data.Backend.Certificate;

/// <summary>
/// The certificate part of the service configuration, kept in the certificate store: LoadData
/// describes every stored certificate, SaveData removes the stored ones a new list leaves out.
/// </summary>
public interface IExternCertificateBackend : IExternalDataBackend<CertificateConfig>
{
    CertificateConfig LoadData();
}
