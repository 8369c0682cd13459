using BriteLio.Transport.Models.Ezeep;

namespace BriteLio.Config.Data.Manager.Interfaces;

/// <summary>
/// Talks to the ezeep connector service for the stored connector.
/// </summary>
public interface IEzeepManager
{
    EzeepConfig GetData();
    /// <summary>Asks the service for a connector and pairing code and stores them.</summary>
    Task TriggerPairing();
    /// <summary>Waits until the pairing code is confirmed; returns the config with its tokens.</summary>
    Task<EzeepConfig> WaitForSignIn(EzeepConfig config);
    /// <summary>Deletes the connector at the service and drops it with its tokens.</summary>
    Task DeleteConnector();
    /// <summary>Renews the tokens with the stored refresh token and reports the connector online.</summary>
    Task Online();
    /// <summary>Reports the connector offline.</summary>
    Task Offline();
}
