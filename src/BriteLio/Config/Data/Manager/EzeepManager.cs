/*
 * Drives the ezeep connector through INetworkEzeepBackend and keeps its state in the EzeepConfig
 * inside the service model. Each network call works on the config read by GetData. The fields it
 * holds afterwards are written back by Store inside the service manager's Action, with
 * applyToRuntime false. Pairing stores the connector id and code, WaitForSignIn polls for a token,
 * Online renews the tokens before reporting online, and DeleteConnector clears every stored id and
 * token.
 */
using BriteLio.Config.Data.Backend.ezeep;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Ezeep;

namespace BriteLio.Config.Data.Manager;

/// <summary>
/// The ezeep connector: pairing, sign-in, online/offline and deletion at the ezeep services; the
/// connector's settings and tokens are kept in ServiceConfig.EzeepConfig.
/// </summary>
public class EzeepManager : IEzeepManager
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);
    /// <summary>
    /// Example: polling every 2 seconds for 5 minutes gives about 150 token requests before pairing
    /// fails.
    /// </summary>
    private static readonly TimeSpan PairingLifetime = TimeSpan.FromMinutes(5);
    private readonly IServiceDataManager _serviceDataManager;
    private readonly INetworkEzeepBackend _network;

    public EzeepManager(IServiceDataManager serviceDataManager, INetworkEzeepBackend network)
    {
        _serviceDataManager = serviceDataManager;
        _network = network;
    }

    public EzeepConfig GetData()
    {
        return _serviceDataManager.GetData().EzeepConfig;
    }

    public async Task TriggerPairing()
    {
        var config = GetData();
        await _network.RequestPairing(config);
        Store(stored =>
        {
            stored.ConnectorId = config.ConnectorId;
            stored.PairingCode = config.PairingCode;
        });
    }

    public async Task<EzeepConfig> WaitForSignIn(EzeepConfig config)
    {
        var deadline = DateTime.UtcNow + PairingLifetime;
        // The deadline is checked only after a failed request, so a request that succeeds late
        // still counts. The returned config is not stored here.
        while (!await _network.RequestToken(config))
        {
            if (DateTime.UtcNow > deadline)
                throw new CommandException("EZEEP_PAIRING_FAILED");
            await Task.Delay(PollInterval);
        }
        return config;
    }

    /// <summary>
    /// Completes before it returns: a factory reset calls it without awaiting, then reboots.
    /// </summary>
    public Task DeleteConnector()
    {
        var config = GetData();
        if (!string.IsNullOrWhiteSpace(config.ConnectorId) && !string.IsNullOrWhiteSpace(config.AccessToken))
            _network.DeleteConnector(config).GetAwaiter().GetResult();
        Store(stored =>
        {
            stored.ConnectorId = null;
            stored.PairingCode = null;
            stored.OrganizationId = null;
            stored.AccessToken = null;
            stored.RefreshToken = null;
        });
        return Task.CompletedTask;
    }

    public async Task Online()
    {
        var config = GetData();
        if (string.IsNullOrWhiteSpace(config.RefreshToken))
            return;
        // The renewed tokens are stored before going online, so the new refresh token is kept even
        // if SetOnline fails.
        await _network.RenewToken(config);
        Store(stored =>
        {
            stored.AccessToken = config.AccessToken;
            stored.RefreshToken = config.RefreshToken;
        });
        await _network.SetOnline(config, true);
    }

    /// <summary>
    /// Completes before it returns: a reboot calls it without awaiting, right before rebooting.
    /// </summary>
    public Task Offline()
    {
        var config = GetData();
        // Without an access token nothing is sent, and the call completes at once.
        if (!string.IsNullOrWhiteSpace(config.AccessToken))
            _network.SetOnline(config, false).GetAwaiter().GetResult();
        return Task.CompletedTask;
    }

    private void Store(Action<EzeepConfig> change)
    {
        // Writes into the EzeepConfig loaded inside the service manager's Action; the other fields
        // of the service model are saved as loaded.
        _serviceDataManager.Action(action => change(action.Data.EzeepConfig), false);
    }
}
