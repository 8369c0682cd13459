using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Commands.Network;

/// <summary>
/// Changes the device's IPv4 settings: stores them and sets them on the wired connection. A
/// failure to apply fails the task.
/// </summary>
public class IpV4ChangeCommand : CommandBase
{
    private readonly INetworkDataManager _manager;
    private readonly ConfigIpV4 _data;
    private readonly bool _storeOnly;

    /// <param name="storeOnly">True keeps the settings for later without touching the device.</param>
    public IpV4ChangeCommand(INetworkDataManager manager, ConfigIpV4 data, bool storeOnly)
    {
        _manager = manager;
        _data = data;
        _storeOnly = storeOnly;
    }

    public override Task Execute()
    {
        _manager.Action(change => change.Data.IpV4 = _data, !_storeOnly);
        return Task.CompletedTask;
    }
}
