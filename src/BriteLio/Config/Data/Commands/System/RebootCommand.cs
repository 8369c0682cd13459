using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;

namespace BriteLio.Config.Data.Commands.System;

/// <summary>
/// Marks the system as restarting (cleared at the next start) and asks the device to reboot.
/// </summary>
public class RebootCommand : CommandBase
{
    private readonly IHost _host;
    private readonly IMaintenanceDataManager _manager;

    public RebootCommand(IHost host, IMaintenanceDataManager manager)
    {
        _host = host;
        _manager = manager;
    }

    public override Task Execute()
    {
        _manager.Action(change => { change.Data.IsRestarting = true; }, false);
        if (!_host.Shell.Run("reboot").Success)
        {
            _manager.Action(change => { change.Data.IsRestarting = false; }, false);
            throw new CommandException("ERROR_REBOOT_FAILED");
        }
        return Task.CompletedTask;
    }
}
