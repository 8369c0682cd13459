using BriteLio.Transport.Models.EAP;

namespace BriteLio.Transport.Models.Network;

/// <summary>
/// The stored network settings of the device's wired connection.
/// </summary>
public class NetworkConfig : ModelBase
{
    public ConfigIpV4 IpV4 { get; set; } = new ConfigIpV4();
    public ConfigIpV6 IpV6 { get; set; } = new ConfigIpV6();
    public ConfigDesc Desc { get; set; } = new ConfigDesc();
    public EapConfig Eap { get; set; } = new EapConfig();
}
