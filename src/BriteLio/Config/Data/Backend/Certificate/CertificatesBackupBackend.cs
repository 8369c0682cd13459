namespace BriteLio.Config.Data.Backend.Certificate;

public class CertificatesBackupBackend : ICertificatesBackupBackend
{
}
