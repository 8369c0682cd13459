/*
 * Drives the WLAN through nmcli for the radio, joining, scans and the access point profile, and
 * through iw to count access point clients. Each helper goes through Check, which throws
 * InvalidOperationException with the error text or exit code. SaveData's join instead throws
 * CommandException with ERROR_WLAN_CONNECT_FAILED.
 */
using BriteLio.Common.Hosting;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Backend.Network;

/// <summary>
/// The device's WLAN through NetworkManager: the radio, the network joined, the access point
/// (a prepared connection profile) and its clients.
/// </summary>
public class ExternalWlanBackend : IExternalWlanBackend
{
    private const string ConnectFailed = "ERROR_WLAN_CONNECT_FAILED";
    private readonly IShell _shell;

    public ExternalWlanBackend(IShell shell)
    {
        _shell = shell;
    }

    public void SaveData(WlanConfig data)
    {
        RadioEnabled(data.RadioEnabled);
        // The radio is always set first. With the radio off, or with neither an SSID nor a BSSID
        // given, nothing is joined.
        if (!data.RadioEnabled || string.IsNullOrWhiteSpace(data.SSID) && string.IsNullOrWhiteSpace(data.BSSID))
            return;
        // The SSID is used as the network name when present. With only a BSSID, the BSSID serves
        // as the name and is also passed as bssid.
        var args = new List<string> { "device", "wifi", "connect", string.IsNullOrWhiteSpace(data.SSID) ? data.BSSID : data.SSID, "ifname", Nmcli.WlanDevice };
        if (!string.IsNullOrEmpty(data.Password))
            args.AddRange(new[] { "password", data.Password });
        if (!string.IsNullOrWhiteSpace(data.BSSID))
            args.AddRange(new[] { "bssid", data.BSSID });
        if (!Nmcli.Run(_shell, args.ToArray()).Success)
            throw new CommandException(ConnectFailed);
    }

    public void RadioEnabled(bool enabled)
    {
        Check(Nmcli.Run(_shell, "radio", "wifi", enabled ? "on" : "off"));
    }

    public void ApEnable()
    {
        Check(Nmcli.Run(_shell, "connection", "up", Nmcli.AccessPointConnection));
    }

    public void ApDisable()
    {
        Check(Nmcli.Run(_shell, "connection", "down", Nmcli.AccessPointConnection));
    }

    public bool HasWiFiOrEthernetNetworkConnection()
    {
        // The access point profile is itself an active connection, so it is excluded; only
        // Ethernet or Wi-Fi links to other networks count.
        return Check(Nmcli.Run(_shell, "-t", "-f", "TYPE,NAME", "connection", "show", "--active")).Lines
            .Select(Nmcli.Fields)
            .Any(f => (f[0] == "802-3-ethernet" || f[0] == "802-11-wireless") && f[1] != Nmcli.AccessPointConnection);
    }

    public int CountClientsConnectedToAccessPoint()
    {
        // iw prints one "Station" header per associated client, so counting those lines counts
        // clients.
        return Check(_shell.Run("iw dev " + Nmcli.WlanDevice + " station dump")).Output
            .Split('\n').Count(line => line.StartsWith("Station "));
    }

    public IEnumerable<WlanNetwork> List()
    {
        // IN-USE is "*" for the joined network, and an unparsable signal becomes 0.
        return Check(Nmcli.Run(_shell, "-t", "-f", "IN-USE,SSID,SIGNAL", "device", "wifi", "list", "--rescan", "yes")).Lines
            .Select(Nmcli.Fields)
            .Select(f => new WlanNetwork { Connected = f[0] == "*", SSID = f[1], SignalPercent = int.TryParse(f[2], out var signal) ? signal : 0 })
            .ToList();
    }

    public void Disconnect()
    {
        Check(Nmcli.Run(_shell, "device", "disconnect", Nmcli.WlanDevice));
    }

    private static ShellResult Check(ShellResult result)
    {
        if (!result.Success)
            throw new InvalidOperationException(string.IsNullOrWhiteSpace(result.Error) ? "exit code " + result.ExitCode : result.Error.Trim());
        return result;
    }
}
