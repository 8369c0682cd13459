/*
 * Empties the host's data folder and then runs RebootCommand, which marks the system as restarting
 * and asks the device to reboot.
 */
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;

namespace BriteLio.Config.Data.Commands.System;

/// <summary>
/// Removes the stored configuration, so every area starts with its defaults, and reboots.
/// </summary>
public class FactoryResetCommand : CommandBase
{
    private readonly IHost _host;
    private readonly IMaintenanceDataManager _manager;

    public FactoryResetCommand(IHost host, IMaintenanceDataManager manager)
    {
        _host = host;
        _manager = manager;
    }

    public override Task Execute()
    {
        // If the folder is missing, only the reboot runs. Otherwise the files are deleted first,
        // then each subfolder recursively, and the folder itself stays.
        var folder = new DirectoryInfo(_host.DataPath);
        if (folder.Exists)
        {
            foreach (var file in folder.GetFiles())
                file.Delete();
            foreach (var directory in folder.GetDirectories())
                directory.Delete(true);
        }
        // An exception from a deletion propagates before this line, so a failed deletion means no
        // reboot.
        return new RebootCommand(_host, _manager).Execute();
    }
}
