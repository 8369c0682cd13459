using BriteLio.Common.Hosting;
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;

namespace BriteLio.Config.Data.Commands.System;

/// <summary>
/// Marks the system as restarting, hands the firmware image to the device's update tool and
/// reboots. The service's own copy of an uploaded image is removed once it was handed over.
/// </summary>
public class FirmwareUpdateCommand : CommandBase
{
    private const string UpdateFailed = "ERROR_FIRMWARE_UPDATE_FAILED";
    private readonly IMaintenanceDataManager _manager;
    private readonly string _filePath;
    private readonly IHost _host;
    private readonly ISettings _settings;

    public FirmwareUpdateCommand(IMaintenanceDataManager manager, string filePath, IHost host, ISettings settings)
    {
        _manager = manager;
        _filePath = filePath;
        _host = host;
        _settings = settings;
    }

    public override Task Execute()
    {
        if (string.IsNullOrWhiteSpace(_filePath) || !_host.FileSystem.FileExists(_filePath))
            throw new CommandException(UpdateFailed);

        try
        {
            _manager.Action(change => { change.Data.IsRestarting = true; }, false);
            if (!_host.Shell.Run("swupdate -i " + Shell.Quote(_filePath)).Success)
            {
                _manager.Action(change => { change.Data.IsRestarting = false; }, false);
                throw new CommandException(UpdateFailed);
            }
        }
        finally
        {
            if (_filePath == _settings.FirmwareUpdateBinaryPath)
                _host.FileSystem.DeleteIfExists(_filePath);
        }

        return new RebootCommand(_host, _manager).Execute();
    }
}
