namespace BriteLio.Transport.Models.Certificate;

/// <summary>
/// Which stored certificates (by thumbprint) the web server and printing use; a certificate is
/// only used while its Use flag is set.
/// </summary>
public class SslConfig : ModelBase
{
    public bool UseWebServerCertificate { get; set; }
    public string WebServerCertificate { get; set; } = "";
    public bool UseRootPrintCertificate { get; set; }
    public string RootPrintCertificate { get; set; } = "";
    public bool UseClientPrintCertificate { get; set; }
    public string ClientPrintCertificate { get; set; } = "";
}
