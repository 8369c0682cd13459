using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Commands.Network;

/// <summary>
/// Stores the WLAN settings and, with connect, sets the radio and joins the network. The
/// censored password that GetWlanConfig hands out keeps the stored one.
/// </summary>
public class WlanSaveCommand : CommandBase
{
    private const string CensoredPassword = "************";
    private readonly IWlanManager _manager;
    private readonly WlanConfig _config;
    private readonly bool _connect;

    public WlanSaveCommand(IWlanManager manager, WlanConfig config, bool connect)
    {
        _manager = manager;
        _config = config;
        _connect = connect;
    }

    public override Task Execute()
    {
        _manager.Action(change =>
        {
            if (_config.Password == CensoredPassword)
                _config.Password = change.Data.Password;
            change.Data = _config;
        }, _connect);
        return Task.CompletedTask;
    }
}
