/*
 * Tests the ezeep connector (pairing, sign-in, sign-out, delete), the ezeep hub gateway service,
 * and universal print publishing with one IPP proxy per printer. InitializeAsync starts an
 * in-process web app on a free loopback port with the ezeep and universal print endpoints mapped,
 * and copies the device tools systemctl and pgrep into a temp folder. Factory points the service
 * at that app's URL and tools folder. _user is a separate HttpClient that acts at the cloud pages,
 * confirming codes as an administrator would. xUnit makes a new class instance per test and runs
 * InitializeAsync and DisposeAsync around it, so each test gets its own cloud app and tools
 * folder.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;
using static BriteLio.Service.Tests.ServiceFactory;

namespace BriteLio.Service.Tests;

/// <summary>
/// ezeep connector, ezeep hub gateway, universal print and its IPP proxies, against the cloud
/// stand-in's endpoints (hosted here on a free port) and the device stand-in's tools.
/// </summary>
public class CloudConnectorTests : IAsyncLifetime
{
    /// <summary>
    /// The cloud app of this instance, started in InitializeAsync and disposed in DisposeAsync.
    /// </summary>
    private WebApplication _cloud;
    /// <summary>
    /// Read after StartAsync, when the bound address carries the real port instead of 0.
    /// </summary>
    private string _cloudUrl;
    /// <summary>
    /// A Guid in "N" format (32 hex digits, no dashes) keeps folders of parallel instances apart.
    /// </summary>
    private readonly string _tools = Path.Combine(Path.GetTempPath(), "britelio-tests", Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Holds no service sign-in; it only talks to the cloud pages whose addresses the service hands
    /// out.
    /// </summary>
    private readonly HttpClient _user = new HttpClient();

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateBuilder();
        // Port 0 lets the operating system pick a free port.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _cloud = builder.Build();
        _cloud.MapEzeep();
        _cloud.MapUniversalPrint();
        await _cloud.StartAsync();
        _cloudUrl = _cloud.Urls.First();
        // Walks up from the test binary folder to the first directory holding stubs/device; if
        // none exists, Parent becomes null and the loop throws.
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(root.FullName, "stubs", "device")))
            root = root.Parent;
        Directory.CreateDirectory(_tools);
        foreach (var tool in new[] { "systemctl", "pgrep" })
            File.Copy(Path.Combine(root.FullName, "stubs", "device", tool), Path.Combine(_tools, tool));
    }

    public async Task DisposeAsync() => await _cloud.DisposeAsync();

    /// <summary>
    /// IppProxyServicePath lies in the tools folder, so the proxy unit files can be read back by
    /// the test.
    /// </summary>
    private ServiceFactory Factory() => new ServiceFactory(new()
    {
        ["Theme"] = "DAP",
        ["DeviceToolsPath"] = _tools,
        ["MupSignInUrl"] = _cloudUrl + "/mup/signin",
        ["MupServiceUrl"] = _cloudUrl + "/mup/print",
        ["IppProxyServicePath"] = Path.Combine(_tools, "systemd"),
    });

    /// <summary>Waits for the task a job answered with; returns its result.</summary>
    private static async Task<JToken> Done(HttpClient client, HttpResponseMessage job)
    {
        var id = (string)(await Json(job))["TaskId"];
        // Up to 30 polls with no delay; stops on completion or failure, otherwise throws with the
        // task id as message.
        for (var i = 0; i < 30; i++)
        {
            var result = await Json(await client.GetAsync($"api/v1/Tasks/GetResult?TaskId={id}"));
            if ((bool)result["HasCompleted"] || (bool)result["HasFailed"])
                return result;
        }
        throw new TimeoutException(id);
    }

    /// <summary>
    /// The order matters: addresses are saved first, TriggerPairing makes the pairing code that
    /// Config then shows, the code is confirmed at AuthUrl, and only then is polling started.
    /// Returns the config after sign-in.
    /// </summary>
    private async Task<JToken> EzeepSignedIn(HttpClient client)
    {
        await Done(client, await client.PostAsJsonAsync("api/v1/Ezeep/Config", new
        {
            AuthServer = _cloudUrl + "/ezeep/auth", AuthUrl = _cloudUrl + "/ezeep/pair", ConnServer = _cloudUrl + "/ezeep/conn", Tpuid = "hub-1",
        }));
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("api/v1/Ezeep/TriggerPairing", null)).StatusCode);
        var config = await Json(await client.GetAsync("api/v1/Ezeep/Config"));
        // The administrator confirms the pairing code on the ezeep page.
        var confirm = new FormUrlEncodedContent(new Dictionary<string, string> { ["pairing_code"] = (string)config["PairingCode"] });
        Assert.Equal(HttpStatusCode.OK, (await _user.PostAsync((string)config["AuthUrl"], confirm)).StatusCode);
        // The config JSON just read is sent back unchanged as the body.
        var signIn = await Done(client, await client.PostAsync("api/v1/Ezeep/StartPolling", new StringContent(config.ToString(), System.Text.Encoding.UTF8, "application/json")));
        Assert.False((bool)signIn["HasFailed"]);
        return await Json(await client.GetAsync("api/v1/Ezeep/Config"));
    }

    [Fact]
    public async Task EzeepPairsSignsInAndSignsOutKeepingTheConnector()
    {
        using var factory = Factory();
        var client = await factory.SignedInClient();

        var signedIn = await EzeepSignedIn(client);
        // Read from the service's own file, since the API answers with "connected" instead of the
        // token.
        var stored = (string)JToken.Parse(File.ReadAllText(Path.Combine(factory.DataPath, "service.json")))["EzeepConfig"]["AccessToken"];
        var signOut = await Done(client, await client.PostAsJsonAsync("api/v1/Ezeep/SignOut", new { delete = false }));
        var signedOut = await Json(await client.GetAsync("api/v1/Ezeep/Config"));

        Assert.Equal("connected", (string)signedIn["AccessToken"]);
        Assert.Equal("stand-in-organization", (string)signedIn["OrganizationId"]);
        Assert.False(string.IsNullOrEmpty(stored));
        // The stored token must not show up anywhere in the config the API returns.
        Assert.DoesNotContain(stored, signedIn.ToString());
        Assert.False((bool)signOut["HasFailed"]);
        Assert.Equal("", (string)signedOut["AccessToken"]);
        // Without delete, sign-out clears the token but keeps the connector id; with delete the id
        // is gone too.
        Assert.Equal((string)signedIn["ConnectorId"], (string)signedOut["ConnectorId"]);
    }

    [Fact]
    public async Task EzeepSignOutWithDeleteDeletesTheConnectorAtTheService()
    {
        using var factory = Factory();
        var client = await factory.SignedInClient();
        await EzeepSignedIn(client);

        var signOut = await Done(client, await client.PostAsJsonAsync("api/v1/Ezeep/SignOut", new { delete = true }));
        var config = await Json(await client.GetAsync("api/v1/Ezeep/Config"));

        Assert.False((bool)signOut["HasFailed"]);
        Assert.Equal("", (string)config["AccessToken"]);
        Assert.Null((string)config["ConnectorId"]);
    }

    [Fact]
    public async Task EzeepDeleteAndTestDropThePairedConnector()
    {
        using var factory = Factory();
        var client = await factory.SignedInClient();
        await EzeepSignedIn(client);

        // Delete drops the connector id; after pairing again, DELETE on Test leaves no id either.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("api/v1/Ezeep/Delete", null)).StatusCode);
        Assert.Null((string)(await Json(await client.GetAsync("api/v1/Ezeep/Config")))["ConnectorId"]);
        await client.PostAsync("api/v1/Ezeep/TriggerPairing", null);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync("api/v1/Ezeep/Test")).StatusCode);
        Assert.Null((string)(await Json(await client.GetAsync("api/v1/Ezeep/Config")))["ConnectorId"]);
    }

    [Fact]
    public async Task EzeepPairingWithoutServiceAddressesIsRefused()
    {
        using var factory = Factory();
        var client = await factory.SignedInClient();

        // No Ezeep/Config was saved, so there are no server addresses to pair with.
        var response = await client.PostAsync("api/v1/Ezeep/TriggerPairing", null);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("EZEEP_SERVER_MISSING", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task EzeepGatewayIsSavedAndItsServiceEnabled()
    {
        using var factory = Factory();
        var client = await factory.SignedInClient();

        // The systemctl tool records each unit's enabled and active state in files under
        // tools/state/systemctl, read below.
        var save = await Done(client, await client.PostAsJsonAsync("api/v1/EzeepGateway/Config", new { Enabled = true }));
        var config = await Json(await client.GetAsync("api/v1/EzeepGateway/Config"));

        Assert.False((bool)save["HasFailed"]);
        Assert.True((bool)config["Enabled"]);
        Assert.Equal("enabled", File.ReadAllText(Path.Combine(_tools, "state", "systemctl", "ezeep-hub-gateway.enabled")).Trim());
        Assert.Equal("active", File.ReadAllText(Path.Combine(_tools, "state", "systemctl", "ezeep-hub-gateway.active")).Trim());

        // A body that doesn't bind fails the save and leaves the stored setting as it was.
        Assert.True((bool)(await Done(client, await client.PostAsJsonAsync("api/v1/EzeepGateway/Config", new { Enabled = "maybe" })))["HasFailed"]);
        Assert.True((bool)(await Json(await client.GetAsync("api/v1/EzeepGateway/Config")))["Enabled"]);
    }

    [Fact]
    public async Task UniversalPrintPublishesEachPrinterWithItsIppProxyOnceSignedIn()
    {
        using var factory = Factory();
        var client = await factory.SignedInClient();
        // Adding the two printers isn't checked here; the published service files below show both
        // exist.
        foreach (var name in new[] { "Office", "Lobby" })
            await client.PostAsJsonAsync("api/v1/Printer/AddPrinter", new { PrnName = name, Address = new { Computer = "192.0.2.5" } });
        // No sign-in has happened in this test run yet (the token is kept for the whole service).
        var refused = await client.PostAsync("api/v1/Mup/PublishPrinters", null);

        // Two calls give two separate codes; the first one is polled but never confirmed.
        var older = await Json(await client.GetAsync("api/v1/Mup/LinkAndCode"));
        var link = await Json(await client.GetAsync("api/v1/Mup/LinkAndCode"));
        var olderPoll = client.PostAsync("api/v1/Mup/PollToken", new StringContent(older.ToString(), System.Text.Encoding.UTF8, "application/json"));
        // Gives the older poll time to be running before the newer one starts.
        await Task.Delay(500);
        // A newer poll cancels the older one.
        var poll = client.PostAsync("api/v1/Mup/PollToken", new StringContent(link.ToString(), System.Text.Encoding.UTF8, "application/json"));
        var signIn = new FormUrlEncodedContent(new Dictionary<string, string> { ["user_code"] = (string)link["user_code"] });
        // Only the newer code is confirmed at the verification page.
        await _user.PostAsync((string)link["verification_uri"], signIn);
        Assert.Equal(HttpStatusCode.OK, (await poll).StatusCode);
        Assert.NotEqual(HttpStatusCode.OK, (await olderPoll).StatusCode);
        var publish = await Done(client, await client.PostAsync("api/v1/Mup/PublishPrinters", null));
        // A client without sign-in reads the IPP proxy state.
        var anonymous = factory.CreateClient();
        var processes = await anonymous.GetFromJsonAsync<string[]>("api/v1/IppProxy/Process");
        var files = await anonymous.GetFromJsonAsync<string[]>("api/v1/IppProxy/ServiceFiles");

        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.False((bool)publish["HasFailed"]);
        // One unit file per printer, named ippproxy- plus the printer name, in sorted order.
        Assert.Equal(new[] { "ippproxy-Lobby.service", "ippproxy-Office.service" }, files);
        // Processes are matched by name suffix; exactly two must belong to these proxies.
        Assert.Equal(2, processes.Count(p => p.EndsWith(" ippproxy-Lobby") || p.EndsWith(" ippproxy-Office")));
        // The Office unit points at the local IPP queue of the printer with the same name.
        Assert.Contains("ipp://localhost/printers/Office", File.ReadAllText(Path.Combine(_tools, "systemd", "ippproxy-Office.service")));
    }

    [Fact]
    public async Task UniversalPrintPollWithAnUnknownCodeFails()
    {
        using var factory = Factory();
        var client = await factory.SignedInClient();

        // A body without device_code is refused with 400; an unknown code yields
        // MUP_SIGN_IN_FAILED in the answer.
        var missing = await client.PostAsJsonAsync("api/v1/Mup/PollToken", new { });
        var unknown = await client.PostAsJsonAsync("api/v1/Mup/PollToken", new { device_code = "unknown" });

        Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
        Assert.Contains("MUP_SIGN_IN_FAILED", await unknown.Content.ReadAsStringAsync());
    }
}
