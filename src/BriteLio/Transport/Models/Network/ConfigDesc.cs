namespace BriteLio.Transport.Models.Network;

/// <summary>
/// How the device describes itself on the network (also served by its SNMP agent).
/// </summary>
public class ConfigDesc : ModelBase
{
    public string Name { get; set; }
    public string Location { get; set; }
    public string Contact { get; set; }
}
