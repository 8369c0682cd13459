/*
 * Drives the service's network, description, 802.1X and WLAN endpoints over HTTP and checks what
 * the copied nmcli script writes into its state folder. Factory gives each test its own temporary
 * tools folder, points DeviceToolsPath at it and seeds a scan list, so tests share no device
 * files. Work the service runs as a task is posted and then polled through Run until the task
 * reports completion, and file assertions are made after Run has returned. Settings are also read
 * back through Get from the same service.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Xunit;
using static BriteLio.Service.Tests.ServiceFactory;

namespace BriteLio.Service.Tests;

/// <summary>Network and WLAN settings, on copies of the nmcli and iw stand-ins.</summary>
public class NetworkTests
{

    /// <summary>
    /// Prefixes the API root and hands the response to the ServiceFactory Json helper, so callers
    /// pass only controller, action and query.
    /// </summary>
    private static async Task<JToken> Get(HttpClient client, string url) => await Json(await client.GetAsync("api/v1/" + url));

    /// <summary>
    /// Only a fresh path under the system temp folder; nothing is created here, callers create what
    /// they need.
    /// </summary>
    private static string Temp() => Path.Combine(Path.GetTempPath(), "britelio-tests", Guid.NewGuid().ToString("N"));

    /// <summary>A service on a stand-in state of its own; nm is the nmcli state folder.</summary>
    private static ServiceFactory Factory(out string nm, Dictionary<string, string> settings = null, string nmcli = null)
    {
        // Each call gets its own tools folder, so tests running side by side never write to the
        // same nm state.
        var tools = Temp();
        nm = Path.Combine(tools, "state", "nm");
        Directory.CreateDirectory(nm);
        foreach (var tool in new[] { "nmcli", "iw" })
            File.Copy(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/device", tool), Path.Combine(tools, tool));
        // A given nmcli body replaces the copied script, which is how
        // AFailingNetworkToolFailsTheIpV4Task makes the tool exit with 1.
        if (nmcli != null)
            File.WriteAllText(Path.Combine(tools, "nmcli"), nmcli);
        // Scan list as name:signal lines: Office appears twice (62 and 81) and one line has an
        // empty name, which the ListNetworks test relies on.
        File.WriteAllText(Path.Combine(nm, "air"), "Office:62\nGuest:40\n:35\nOffice:81\nLab:90\n");
        // The caller's dictionary is written to, not copied, so a passed-in settings map ends up
        // holding DeviceToolsPath too.
        settings ??= new Dictionary<string, string>();
        settings["DeviceToolsPath"] = tools;
        return new ServiceFactory(settings);
    }

    /// <summary>Posts a job and returns its task's result.</summary>
    private static async Task<JToken> Run(HttpClient client, string url, object body)
    {
        // The POST only starts the work; its body carries the TaskId polled below.
        var response = await client.PostAsJsonAsync("api/v1/" + url, body);
        response.EnsureSuccessStatusCode();
        var task = await Json(response);
        // At most 100 polls with 100 ms pauses, roughly ten seconds, before the TimeoutException
        // naming the URL.
        for (var i = 0; i < 100; i++)
        {
            var result = await Get(client, $"Tasks/GetResult?TaskId={task["TaskId"]}");
            // The whole result is returned so tests can check HasFailed and Errors themselves.
            if ((bool)result["HasCompleted"])
                return result;
            await Task.Delay(100);
        }
        throw new TimeoutException(url);
    }

    /// <summary>
    /// Static settings that differ only in the mask; two DNS servers are given so the dns line
    /// lists both.
    /// </summary>
    private static object StaticIp(string mask) => new { Dhcp = false, Address = "192.168.10.5", SubnetMask = mask, Gateway = "192.168.10.1", PrimaryDns = "192.168.10.2", SecondaryDns = "9.9.9.9" };

    [Fact]
    public async Task SetIpV4AppliesStaticAndDhcpSettingsToTheWiredConnection()
    {
        using var factory = Factory(out var nm);
        var client = await factory.SignedInClient();

        Assert.False((bool)(await Run(client, "Network/SetIpV4Config", StaticIp("255.255.255.0")))["HasFailed"]);
        Assert.Contains("ipv4.method=manual\nipv4.addresses=192.168.10.5/24\nipv4.gateway=192.168.10.1\nipv4.dns=192.168.10.2 9.9.9.9\n", File.ReadAllText(nm + "/con/eth0"));
        Assert.Equal("192.168.10.5", (string)(await Get(client, "Network/GetIpV4Config"))["Address"]);

        Assert.False((bool)(await Run(client, "Network/SetIpV4Config", new { Dhcp = true }))["HasFailed"]);
        // Switching to DHCP must also empty ipv4.addresses, or the old static address would stay
        // on the connection.
        Assert.Contains("ipv4.method=auto\nipv4.addresses=\n", File.ReadAllText(nm + "/con/eth0"));
    }

    [Fact]
    public async Task SetIpV4RefusesAMaskWithGapsAndKeepsTheStoredSettings()
    {
        using var factory = Factory(out _);
        var client = await factory.SignedInClient();

        var response = await client.PostAsJsonAsync("api/v1/Network/SetIpV4Config", StaticIp("255.0.255.0"));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("ERROR_IPV4_SUBNETMASK_INVALID", await response.Content.ReadAsStringAsync());
        // Dhcp still true shows the refused request left the stored config unchanged.
        Assert.True((bool)(await Get(client, "Network/GetIpV4Config"))["Dhcp"]);
    }

    [Fact]
    public async Task AFailingNetworkToolFailsTheIpV4Task()
    {
        using var factory = Factory(out _, nmcli: "#!/bin/sh\nexit 1\n");
        var client = await factory.SignedInClient();

        // The request itself is accepted, as Run would otherwise throw; the tool failure shows
        // only in the task result.
        var result = await Run(client, "Network/SetIpV4Config", StaticIp("255.255.0.0"));

        Assert.True((bool)result["HasFailed"]);
        Assert.Equal("ERROR_NETWORK_APPLY_FAILED", (string)result["Errors"][0]);
    }

    [Fact]
    public async Task SetIpV6OnlyStoresTheSettings()
    {
        using var factory = Factory(out var nm);
        var client = await factory.SignedInClient();

        (await client.PostAsJsonAsync("api/v1/Network/SetIpV6Config", new { Automatic = false, Address = "fd00::5", PrefixLength = 48 })).EnsureSuccessStatusCode();

        Assert.Equal(48, (int)(await Get(client, "Network/GetIpV6Config"))["PrefixLength"]);
        // The log may not exist if nmcli was never called, hence the empty-string fallback; no
        // eth0 entry shows nmcli was not asked to change the wired connection.
        Assert.DoesNotContain("eth0", File.Exists(nm + "/log") ? File.ReadAllText(nm + "/log") : "");
    }

    [Fact]
    public async Task SetDescConfigStoresTheDescriptionAndZeroesTheAgentRevisionHash()
    {
        using var factory = Factory(out _);
        // A non-zero hash is seeded so the zero read back below can only come from SetDescConfig.
        File.WriteAllText(factory.DataPath + "/snmpagent.json", "{\"RevisionHash\":7}");
        var client = await factory.SignedInClient();

        (await client.PostAsJsonAsync("api/v1/Network/SetDescConfig", new { Name = "Hub 1", Location = "Floor 2" })).EnsureSuccessStatusCode();

        Assert.Equal("Floor 2", (string)(await Get(client, "Network/GetDescConfig"))["Location"]);
        Assert.Equal(0, (int)JToken.Parse(File.ReadAllText(factory.DataPath + "/snmpagent.json"))["RevisionHash"]);
    }

    /// <summary>A certificate in the store's form.</summary>
    private static string Store(string store, bool withKey)
    {
        // Each call makes a new key pair, so two certificates in one test get distinct
        // thumbprints.
        using var rsa = RSA.Create(2048);
        // Valid from one day back to one day ahead, so it is current whatever the time of day.
        var cert = new CertificateRequest("CN=test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        Directory.CreateDirectory(store);
        // The file is named after the thumbprint; with withKey the PKCS#8 private key follows the
        // certificate in the same PEM file.
        File.WriteAllText(Path.Combine(store, cert.Thumbprint + ".pem"), cert.ExportCertificatePem() + "\n" + (withKey ? rsa.ExportPkcs8PrivateKeyPem() : ""));
        return cert.Thumbprint;
    }

    [Fact]
    public async Task SetEapChecksTheCertificatesTheTypeNeedsThenAppliesIt()
    {
        var store = Temp();
        using var factory = Factory(out var nm, new Dictionary<string, string> { ["CertificateStorePath"] = store });
        // root is stored without a private key, key with one.
        var (root, key) = (Store(store, false), Store(store, true));
        var client = await factory.SignedInClient();

        // PEAP (= PEAP_MSCHAPv2) needs a client certificate, PEAPMSCHAP (= EAP_TTLS) does not.
        var refused = await client.PostAsJsonAsync("api/v1/Network/SetEAP", new { IsActive = true, SelectedType = "PEAP", RootCertThumbprint = root, ClientCertThumbprint = "0815" });
        // The whole body is compared, so the refusal must name only ClientCertThumbprint; the
        // thumbprint sent has no file in the store.
        Assert.Equal("{\"ClientCertThumbprint\":[\"CERTIFICATE_NOT_FOUND\"]}", await refused.Content.ReadAsStringAsync());
        // IsActive still false shows the refused request stored nothing.
        Assert.False((bool)(await Get(client, "Network/GetEap"))["IsActive"]);
        Assert.False((bool)(await Run(client, "Network/SetEAP", new { IsActive = true, SelectedType = "PEAPMSCHAP", RootCertThumbprint = root }))["HasFailed"]);
        Assert.Contains("802-1x.eap=ttls\n", File.ReadAllText(nm + "/con/eth0"));

        await Run(client, "Network/SetEAP", new { IsActive = true, SelectedType = "EAP_TLS", RootCertThumbprint = root, ClientCertThumbprint = key });
        // Every line is written even when empty: phase2-auth is cleared for TLS, and both
        // certificate paths point at the .pem files in the store folder.
        Assert.Contains($"802-1x.eap=tls\n802-1x.phase2-auth=\n802-1x.ca-cert={store}/{root}.pem\n802-1x.client-cert={store}/{key}.pem\n", File.ReadAllText(nm + "/con/eth0"));
    }

    [Fact]
    public async Task SetWlanConfigJoinsTheNetworkAndKeepsThePasswordHidden()
    {
        using var factory = Factory(out var nm);
        var client = await factory.SignedInClient();

        Assert.False((bool)(await Run(client, "Wlan/SetWlanConfig", new { RadioEnabled = true, SSID = "Office", Password = "s3cret" }))["HasFailed"]);
        var config = await Get(client, "Wlan/GetWlanConfig");
        // The stored password is never returned as is; GetWlanConfig answers twelve asterisks
        // instead.
        Assert.Equal("************", (string)config["Password"]);
        // The censored password sent back keeps the stored one.
        await Run(client, "Wlan/SetWlanConfig", config.ToObject<Dictionary<string, object>>());

        // The active file lists connected profiles; Office is in it once joined.
        Assert.Contains("Office", File.ReadAllLines(nm + "/active"));
        Assert.Contains("802-11-wireless-security.psk=s3cret\n", File.ReadAllText(nm + "/con/Office"));
    }

    [Fact]
    public async Task ListNetworksShowsTheConnectedOneFirstThenBySignalEachNameOnce()
    {
        using var factory = Factory(out _);
        var client = await factory.SignedInClient();
        // Joining Office makes it the connected network that ListNetworks puts first.
        await Run(client, "Wlan/SetWlanConfig", new { RadioEnabled = true, SSID = "Office" });

        var shown = await Get(client, "Wlan/ListNetworks");
        var all = await Get(client, "Wlan/ListNetworks?showHidden=true");

        // From the seeded scan list: Office leads as connected, then Lab (90) before Guest (40) by
        // signal; Office's second entry and the empty name are left out.
        Assert.Equal(new[] { "Office", "Lab", "Guest" }, shown.Select(n => (string)n["SSID"]));
        // With showHidden the empty-named network (signal 35) is added, still after the others.
        Assert.Equal(new[] { "Office", "Lab", "Guest", "" }, all.Select(n => (string)n["SSID"]));
    }

    [Fact]
    public async Task DisconnectLeavesTheNetworkAndFailsWhenNotConnected()
    {
        using var factory = Factory(out var nm);
        var client = await factory.SignedInClient();
        await Run(client, "Wlan/SetWlanConfig", new { RadioEnabled = true, SSID = "Guest" });

        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/v1/Wlan/Disconnect")).StatusCode);
        Assert.DoesNotContain("Guest", File.ReadAllLines(nm + "/active"));
        // With nothing connected any more, a second Disconnect answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/v1/Wlan/Disconnect")).StatusCode);
    }

    [Fact]
    public async Task WlanServiceRunsTheAccessPointAtFirstStartUntilItsLifetimeEnds()
    {
        // A lifetime of zero minutes lets the access point's shutdown follow right after its
        // start.
        using var factory = Factory(out var nm, new Dictionary<string, string> { ["WlanAccessPointLifetimeMinutes"] = "0" });
        // An empty active file means no network is connected when the service starts.
        File.WriteAllText(nm + "/active", "");
        File.WriteAllText(Path.Combine(factory.DataPath, "wlan.json"), "{\"RadioEnabled\":true,\"ApEnabled\":true}");
        var log = Path.Combine(nm, "log");

        // Deleting the marker makes the service treat this start as its first; it lives in
        // /dev/shm, shared by every test run on the machine.
        File.Delete("/dev/shm/.BriteLio.WlanServiceFirstTime.marker");
        // Creating a client starts the host and with it the WLAN service; no request is sent.
        factory.CreateClient();
        // Waits up to about ten seconds for the down command to reach the nmcli log.
        for (var i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Contains("connection down Hotspot")); i++)
            await Task.Delay(100);

        // Only Hotspot lines are compared: exactly one up followed by one down.
        Assert.Equal(new[] { "connection up Hotspot", "connection down Hotspot" }, File.ReadAllLines(log).Where(l => l.Contains("Hotspot")));
    }
}
