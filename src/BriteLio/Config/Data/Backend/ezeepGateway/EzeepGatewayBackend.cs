using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.EzeepHubGateway;

namespace BriteLio.Config.Data.Backend.ezeepGateway;

/// <summary>
/// Keeps the gateway settings in the data folder and enables or disables the device's gateway
/// service to match.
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
        base.SaveData(data);
        var result = _host.Shell.Run(data.Enabled
            ? $"systemctl enable {Unit} && systemctl start {Unit}"
            : $"systemctl stop {Unit} && systemctl disable {Unit}");
        if (!result.Success)
            throw new CommandException("EZEEP_GATEWAY_APPLY_FAILED");
    }
}
