using BriteLio.Transport.Models.Certificate;
using BriteLio.Transport.Models.Ezeep;
using BriteLio.Transport.Models.Printing;

namespace BriteLio.Transport.Models.Service;

/// <summary>
/// The stored service configuration: printers, certificates, SSL, ezeep and the DalroTo ports.
/// </summary>
public class ServiceConfig : ModelBase
{
    public CertificateConfig CertificateConfig { get; set; } = new CertificateConfig();
    public SslConfig SslConfig { get; set; } = new SslConfig();
    public EzeepConfig EzeepConfig { get; set; } = new EzeepConfig();
    public PrinterConfig PrinterConfig { get; set; } = new PrinterConfig();
    public DalroToConfig DalroToConfig { get; set; } = new DalroToConfig();
}
