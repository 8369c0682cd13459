namespace BriteLio.Transport.Models.Network;

/// <summary>
/// IPv6 of the wired connection: automatic, or a fixed address with prefix length and gateway.
/// </summary>
public class ConfigIpV6 : ModelBase
{
    public bool Enabled { get; set; } = true;
    public bool Automatic { get; set; } = true;
    public string Address { get; set; }
    public int PrefixLength { get; set; } = 64;
    public string Gateway { get; set; }
}
