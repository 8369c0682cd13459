/*
 * With delete, only the manager's DeleteConnector runs and the command returns. Otherwise the
 * stored access and refresh tokens are set to null through the service data manager, and every
 * other ezeep field is left as stored.
 */
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;

namespace BriteLio.Config.Data.Commands.Ezeep;

/// <summary>
/// Drops the connector's tokens; with delete, deletes the connector at the service as well.
/// </summary>
public class EzeepSignOutCommand : CommandBase
{
    private readonly IServiceDataManager _serviceDataManager;
    private readonly IEzeepManager _ezeepManager;
    private readonly bool _delete;

    public EzeepSignOutCommand(IServiceDataManager serviceDataManager, IEzeepManager ezeepManager, bool delete)
    {
        _serviceDataManager = serviceDataManager;
        _ezeepManager = ezeepManager;
        _delete = delete;
    }

    public override async Task Execute()
    {
        if (_delete)
        {
            await _ezeepManager.DeleteConnector();
            // The early return means this command clears no tokens itself on the delete path.
            return;
        }
        _serviceDataManager.Action(action =>
        {
            action.Data.EzeepConfig.AccessToken = null;
            action.Data.EzeepConfig.RefreshToken = null;
        }, false);
    }
}
