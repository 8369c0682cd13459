namespace BriteLio.Transport.Models.EAP;

/// <summary>
/// 802.1X on the wired connection; the certificates are named by thumbprint.
/// </summary>
public class EapConfig : ModelBase
{
    public bool IsActive { get; set; }
    public EAPTypes SelectedType { get; set; }
    public string RootCertThumbprint { get; set; }
    public string ClientCertThumbprint { get; set; }
}
