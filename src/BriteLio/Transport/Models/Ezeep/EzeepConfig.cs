namespace BriteLio.Transport.Models.Ezeep;

/// <summary>
/// The stored ezeep connector settings and its tokens (kept in ServiceConfig).
/// </summary>
public class EzeepConfig : ModelBase
{
    /// <summary>Base address of the ezeep sign-in (OAuth) server.</summary>
    public string AuthServer { get; set; }
    /// <summary>The page where an administrator enters the pairing code.</summary>
    public string AuthUrl { get; set; }
    /// <summary>Base address of the ezeep connector service.</summary>
    public string ConnServer { get; set; }
    public string PrintingServer { get; set; }
    public string Tpuid { get; set; }
    public string ConnectorId { get; set; }
    public string PairingCode { get; set; }
    public string OrganizationId { get; set; }
    public string AccessToken { get; set; }
    public string RefreshToken { get; set; }
}
