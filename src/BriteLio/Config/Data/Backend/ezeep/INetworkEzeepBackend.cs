using BriteLio.Transport.Models.Ezeep;

namespace BriteLio.Config.Data.Backend.ezeep;

/// <summary>
/// The ezeep services' HTTP calls, at the addresses the given config holds. Answers are written
/// into that config.
/// </summary>
public interface INetworkEzeepBackend
{
    /// <summary>Asks the connector service for a connector; sets ConnectorId and PairingCode.</summary>
    Task RequestPairing(EzeepConfig config);
    /// <summary>Asks for the tokens of a paired connector; false while the pairing is unconfirmed.</summary>
    Task<bool> RequestToken(EzeepConfig config);
    /// <summary>Renews AccessToken and RefreshToken with the refresh token.</summary>
    Task RenewToken(EzeepConfig config);
    Task SetOnline(EzeepConfig config, bool online);
    Task DeleteConnector(EzeepConfig config);
}
