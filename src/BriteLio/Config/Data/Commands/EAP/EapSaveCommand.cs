using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.EAP;

namespace BriteLio.Config.Data.Commands.EAP;

/// <summary>
/// Stores the 802.1X settings and, when ordered by the user, sets them on the wired connection.
/// </summary>
public class EapSaveCommand : CommandBase
{
    private readonly INetworkDataManager _manager;
    private readonly EapConfig _data;
    private readonly bool _isOrdered;

    /// <param name="isOrdered">True: the user ordered the change, so it is applied to the device now.</param>
    public EapSaveCommand(INetworkDataManager manager, EapConfig data, bool isOrdered)
    {
        _manager = manager;
        _data = data;
        _isOrdered = isOrdered;
    }

    public override Task Execute()
    {
        _manager.Action(change => change.Data.Eap = _data, _isOrdered);
        return Task.CompletedTask;
    }
}
