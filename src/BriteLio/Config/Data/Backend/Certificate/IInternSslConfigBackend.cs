namespace BriteLio.Config.Data.Backend.Certificate;

/// <summary>
/// The SSL selection is stored as part of the service configuration (ServiceConfig.SslConfig).
/// </summary>
public interface IInternSslConfigBackend
{
}
