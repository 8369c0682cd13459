/*
 * Takes the EzeepConfig out of the posted ServiceConfig. Inside a service data manager change,
 * passed with false, it copies five address and id fields onto the stored EzeepConfig.
 */
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Service;

namespace BriteLio.Config.Data.Commands.Ezeep;

/// <summary>
/// Stores the ezeep service addresses and hub id; the connector and its tokens stay as they are.
/// </summary>
public class EzeepSaveCommand : CommandBase
{
    private readonly IServiceDataManager _serviceDataManager;
    private readonly ServiceConfig _config;

    public EzeepSaveCommand(IServiceDataManager serviceDataManager, ServiceConfig config)
    {
        _serviceDataManager = serviceDataManager;
        _config = config;
    }

    public override Task Execute()
    {
        // A null ServiceConfig or a missing EzeepConfig throws before the manager is touched, so
        // nothing is stored.
        var posted = _config?.EzeepConfig ?? throw new CommandException("EZEEP_CONFIG_MISSING");
        _serviceDataManager.Action(action =>
        {
            // The stored object is changed in place rather than replaced, so every field not
            // copied below keeps its stored value.
            var stored = action.Data.EzeepConfig;
            stored.AuthServer = posted.AuthServer;
            stored.AuthUrl = posted.AuthUrl;
            stored.ConnServer = posted.ConnServer;
            stored.PrintingServer = posted.PrintingServer;
            stored.Tpuid = posted.Tpuid;
        }, false);
        return Task.CompletedTask;
    }
}
