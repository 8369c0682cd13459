/*
 * Hands the posted config to the ezeep manager and awaits its signed-in result. It then copies the
 * three token fields into the stored EzeepConfig, clears the pairing code and finally calls
 * Online.
 */
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Ezeep;

namespace BriteLio.Config.Data.Commands.Ezeep;

/// <summary>
/// Waits until the pairing in the given config is confirmed, stores the tokens and reports the
/// connector online.
/// </summary>
public class EzeepSignInCommand : CommandBase
{
    private readonly IEzeepManager _ezeepManager;
    private readonly IServiceDataManager _serviceDataManager;
    private readonly EzeepConfig _config;

    public EzeepSignInCommand(IEzeepManager ezeepManager, IServiceDataManager serviceDataManager, EzeepConfig config)
    {
        _ezeepManager = ezeepManager;
        _serviceDataManager = serviceDataManager;
        _config = config;
    }

    public override async Task Execute()
    {
        // A null config throws EZEEP_CONFIG_MISSING before any waiting starts.
        var signedIn = await _ezeepManager.WaitForSignIn(_config ?? throw new CommandException("EZEEP_CONFIG_MISSING"));
        _serviceDataManager.Action(action =>
        {
            var stored = action.Data.EzeepConfig;
            stored.AccessToken = signedIn.AccessToken;
            stored.RefreshToken = signedIn.RefreshToken;
            stored.OrganizationId = signedIn.OrganizationId;
            stored.PairingCode = null;
        }, false);
        // Online runs only after the change above, so a failure here leaves the new tokens already
        // stored.
        await _ezeepManager.Online();
    }
}
