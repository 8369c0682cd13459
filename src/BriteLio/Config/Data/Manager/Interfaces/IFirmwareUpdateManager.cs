namespace BriteLio.Config.Data.Manager.Interfaces;

/// <summary>
/// Registered by ManagerTopic; the firmware update itself runs as FirmwareUpdateCommand.
/// </summary>
public interface IFirmwareUpdateManager
{
}
