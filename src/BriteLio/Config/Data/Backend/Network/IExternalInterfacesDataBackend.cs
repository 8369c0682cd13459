namespace BriteLio.Config.Data.Backend.Network;

/// <summary>
/// Registered by the backend topic; the wired connection's settings are applied as a whole by
/// ExternalNetworkDataBackend, so nothing calls this.
/// </summary>
public interface IExternalInterfacesDataBackend
{
}
