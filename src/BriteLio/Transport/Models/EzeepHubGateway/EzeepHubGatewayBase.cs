namespace BriteLio.Transport.Models.EzeepHubGateway;

/// <summary>
/// The ezeep hub gateway settings: whether the device runs the gateway service.
/// </summary>
public class EzeepHubGatewayBase : ModelBase
{
    public bool Enabled { get; set; }
}
