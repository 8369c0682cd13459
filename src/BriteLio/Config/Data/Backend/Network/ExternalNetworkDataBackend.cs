/*
 * Turns a NetworkConfig into three nmcli commands on the wired profile: one IPv4 modify, one
 * 802.1X modify, then activating the profile so the changes take effect. A failing command throws
 * CommandException with ERROR_NETWORK_APPLY_FAILED, and modifications already made stay in place.
 */
using BriteLio.Common.Hosting;
using BriteLio.Common.Certificates;
using BriteLio.Transport.Models.EAP;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Backend.Network;

/// <summary>
/// Sets IPv4 and 802.1X on the device's wired connection profile and reactivates it. IPv6 and
/// the description are only stored.
/// </summary>
public class ExternalNetworkDataBackend : IExternalNetworkDataBackend
{
    private const string ApplyFailed = "ERROR_NETWORK_APPLY_FAILED";
    private readonly IShell _shell;
    private readonly ICertificateLoader _certificates;

    public ExternalNetworkDataBackend(IShell shell, ICertificateLoader certificates)
    {
        _shell = shell;
        _certificates = certificates;
    }

    public void SaveData(NetworkConfig data)
    {
        var ip = data.IpV4;
        var dns = string.Join(" ", new[] { ip.PrimaryDns, ip.SecondaryDns }.Where(d => !string.IsNullOrWhiteSpace(d)));
        // With DHCP the static fields are set empty, which clears an address, gateway and DNS left
        // over from manual mode.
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
        // A missing, inactive or None EAP configuration removes the profile's 802-1x setting.
        if (eap == null || !eap.IsActive || eap.SelectedType == EAPTypes.None)
        {
            modify.AddRange(new[] { "remove", "802-1x" });
            return modify.ToArray();
        }
        // Any type besides EAP-TLS and PEAP-MSCHAPv2 falls through to TTLS with MSCHAPv2. TLS sets
        // phase2 empty to clear one set earlier.
        modify.AddRange(eap.SelectedType switch
        {
            EAPTypes.EAP_TLS => new[] { "802-1x.eap", "tls", "802-1x.phase2-auth", "" },
            EAPTypes.PEAP_MSCHAPv2 => new[] { "802-1x.eap", "peap", "802-1x.phase2-auth", "mschapv2" },
            _ => new[] { "802-1x.eap", "ttls", "802-1x.phase2-auth", "mschapv2" },
        });
        modify.AddRange(new[] { "802-1x.ca-cert", CertificateFile(eap.RootCertThumbprint) });
        // Only EAP-TTLS does without a client certificate (see EAPTypes).
        var client = eap.SelectedType == EAPTypes.EAP_TTLS ? "" : CertificateFile(eap.ClientCertThumbprint);
        // One file serves as both the client certificate and the private key. For TTLS both are
        // set empty, clearing any left by an earlier type.
        modify.AddRange(new[] { "802-1x.client-cert", client, "802-1x.private-key", client });
        return modify.ToArray();
    }

    /// <summary>The store's file of the certificate, which also holds its key.</summary>
    private string CertificateFile(string thumbprint)
    {
        return string.IsNullOrWhiteSpace(thumbprint) ? "" : _certificates.Store.FileOf(thumbprint);
    }

    private void Apply(params string[] args)
    {
        if (!Nmcli.Run(_shell, args).Success)
            throw new CommandException(ApplyFailed);
    }
}
