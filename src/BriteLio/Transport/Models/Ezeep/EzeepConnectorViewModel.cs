namespace BriteLio.Transport.Models.Ezeep;

/// <summary>
/// The ezeep settings as the client sees them: the access token only as "connected" or empty.
/// </summary>
public class EzeepConnectorViewModel : ModelBase
{
    public string AuthServer { get; set; }
    public string AuthUrl { get; set; }
    public string ConnServer { get; set; }
    public string PrintingServer { get; set; }
    public string Tpuid { get; set; }
    public string ConnectorId { get; set; }
    public string PairingCode { get; set; }
    public string OrganizationId { get; set; }
    public string AccessToken { get; set; }
}
