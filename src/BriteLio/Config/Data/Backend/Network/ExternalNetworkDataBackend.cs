using BriteLio.Common.Hosting;
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.EAP;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Backend.Network;

/// <summary>
/// Sets IPv4 and 802.1X on the device's wired connection profile and reactivates it. IPv6 and
/// the description are only stored.
/// </summary>
public class ExternalNetworkDataBackend : IexternalNetworkDataBackend
{
    private const string ApplyFailed = "ERROR_NETWORK_APPLY_FAILED";
    private readonly IShell _shell;
    private readonly ISettings _settings;

    public ExternalNetworkDataBackend(IShell shell, ISettings settings)
    {
        _shell = shell;
        _settings = settings;
    }

    public void SaveData(NetworkConfig data)
    {
        var ip = data.IpV4;
        var dns = string.Join(" ", new[] { ip.PrimaryDns, ip.SecondaryDns }.Where(d => !string.IsNullOrWhiteSpace(d)));
        Apply("connection", "modify", Nmcli.WiredConnection,
            "ipv4.method", ip.Dhcp ? "auto" : "manual",
            "ipv4.addresses", ip.Dhcp ? "" : ip.Address + "/" + ConfigIpV4.PrefixLength(ip.SubnetMask),
            "ipv4.gateway", ip.Dhcp ? "" : ip.Gateway,
            "ipv4.dns", ip.Dhcp ? "" : dns);
        Apply(EapArguments(data.Eap));
        Apply("connection", "up", Nmcli.WiredConnection);
    }

    private string[] EapArguments(EapConfig eap)
    {
        var modify = new List<string> { "connection", "modify", Nmcli.WiredConnection };
        if (eap == null || !eap.IsActive || eap.SelectedType == EAPTypes.None)
        {
            modify.AddRange(new[] { "remove", "802-1x" });
            return modify.ToArray();
        }
        modify.AddRange(eap.SelectedType switch
        {
            EAPTypes.EAP_TLS => new[] { "802-1x.eap", "tls", "802-1x.phase2-auth", "" },
            EAPTypes.PEAP_MSCHAPv2 => new[] { "802-1x.eap", "peap", "802-1x.phase2-auth", "mschapv2" },
            _ => new[] { "802-1x.eap", "ttls", "802-1x.phase2-auth", "mschapv2" },
        });
        modify.AddRange(new[] { "802-1x.ca-cert", CertificateFile(eap.RootCertThumbprint) });
        // Only EAP-TTLS does without a client certificate (see EAPTypes).
        var client = eap.SelectedType == EAPTypes.EAP_TTLS ? "" : CertificateFile(eap.ClientCertThumbprint);
        modify.AddRange(new[] { "802-1x.client-cert", client, "802-1x.private-key", client });
        return modify.ToArray();
    }

    /// <summary>The certificate store (as PlatformTopic sets it up) keeps each certificate, with its key, as a PEM file named by thumbprint.</summary>
    private string CertificateFile(string thumbprint)
    {
        return string.IsNullOrWhiteSpace(thumbprint) ? "" : Path.Combine(_settings.CertificateStorePath ?? Path.Combine(_settings.DataPath ?? "", "certificates"), Path.GetFileName(thumbprint) + ".pem");
    }

    private void Apply(params string[] args)
    {
        if (!Nmcli.Run(_shell, args).Success)
            throw new CommandException(ApplyFailed);
    }
}
