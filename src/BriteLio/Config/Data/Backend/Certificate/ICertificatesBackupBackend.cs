namespace BriteLio.Config.Data.Backend.Certificate;

/// <summary>
/// Registered by the program; nothing uses it yet.
/// </summary>
public interface ICertificatesBackupBackend
{
}
