using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.EzeepHubGateway;

namespace BriteLio.Config.Data.Backend.ezeepGateway;

/// <summary>
/// Enables or disables the device's gateway service and, once that succeeded, keeps the gateway
/// settings in the data folder.
/// </summary>
public class EzeepGatewayBackend : JsonInternBackend<EzeepHubGatewayBase>, IEzeepGatewayBackend
{
    private const string Unit = "ezeep-hub-gateway.service";
    private readonly IHost _host;

    public EzeepGatewayBackend(ISettings settings, IHost host) : base(settings, "ezeepgateway.json")
    {
        _host = host;
    }

    public override void SaveData(EzeepHubGatewayBase data)
    {
        var result = _host.Shell.Run(data.Enabled
            ? $"systemctl enable {Unit} && systemctl start {Unit}"
            : $"systemctl stop {Unit} && systemctl disable {Unit}");
        if (!result.Success)
            throw new CommandException("EZEEP_GATEWAY_APPLY_FAILED");
        base.SaveData(data);
    }
}
