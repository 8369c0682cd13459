using BriteLio.Transport.Models.EzeepHubGateway;

namespace BriteLio.Config.Data.Backend.ezeepGateway;

/// <summary>
/// Stores the ezeep hub gateway settings and applies them to the device.
/// </summary>
public interface IEzeepGatewayBackend
{
    EzeepHubGatewayBase LoadData();
    void SaveData(EzeepHubGatewayBase data);
}
