/*
 * Tests the service's SNMP endpoints end to end over HTTP: each test signs in through a fresh
 * ServiceFactory, posts settings that run as queued tasks, and polls them with Run before checking
 * the stored settings, the agent configuration file and the systemctl log. Real snmpd processes
 * are started on the first non-loopback IPv4 address on a free UDP port, and snmpget queries them
 * to show that a written configuration really works. The assembly attribute in ServiceFactory
 * makes tests run one at a time, which the counts taken from the shared systemctl log rely on.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;
using static BriteLio.Service.Tests.ServiceFactory;

namespace BriteLio.Service.Tests;

/// <summary>
/// SNMP agent, manager defaults and proxy, printer monitoring. A real snmpd on this machine's network
/// address (monitoring refuses loopback) stands in for a network printer (and checks the agent configuration the hub writes).
/// </summary>
public class SnmpTests
{
    /// <summary>How often the systemctl stand-in was asked to do this to the agent (other tests' starts stop it too).</summary>
    private static int AgentRequests(string action)
    {
        // Climbs five levels from the test output folder. Each log line is "action unit", so only
        // exact lines such as "restart snmpd" count. A missing log counts as 0.
        var log = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/device/state/systemctl/log");
        return File.Exists(log) ? File.ReadAllLines(log).Count(line => line == action + " snmpd") : 0;
    }

    private static ServiceFactory Factory(out string agentFile)
    {
        // A fresh GUID folder per factory, apart from the factory's DataPath; this method does not
        // create it.
        var dir = Path.Combine(Path.GetTempPath(), "britelio-tests", Guid.NewGuid().ToString("N"));
        agentFile = Path.Combine(dir, "snmpd.conf");
        // ServiceFactory prefixes the key, so the service reads it as
        // Settings:SnmpAgentConfigPath.
        return new ServiceFactory(new Dictionary<string, string> { ["SnmpAgentConfigPath"] = agentFile });
    }

    /// <summary>Posts a job and waits for its task; returns the task's result.</summary>
    private static async Task<JToken> Run(HttpClient client, string url, object body)
    {
        var response = await client.PostAsJsonAsync(url, body);
        // Queueing must succeed, so requests refused with 400 cannot be sent through Run.
        response.EnsureSuccessStatusCode();
        var task = await Json(response);
        // Polls up to 100 times with 100 ms pauses, about 10 s plus request time, then throws. A
        // failed task also counts as completed and is returned for callers to check HasFailed.
        for (var i = 0; i < 100; i++)
        {
            var result = await Json(await client.GetAsync($"api/v1/Tasks/GetResult?TaskId={task["TaskId"]}"));
            if ((bool)result["HasCompleted"])
                return result;
            await Task.Delay(100);
        }
        throw new TimeoutException(url);
    }

    /// <summary>
    /// Static, so every test uses the same address. First throws when the machine has no such
    /// address.
    /// </summary>
    private static readonly string PrinterHost = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
        .SelectMany(nic => nic.GetIPProperties().UnicastAddresses).Select(unicast => unicast.Address)
        .First(address => address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address)).ToString();

    private static int FreeUdpPort()
    {
        // Binding port 0 makes the system pick a free port; disposing the client releases it for
        // snmpd or leaves it silent.
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(PrinterHost), 0));
        return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
    }

    /// <summary>A real snmpd on PrinterHost with the given configuration.</summary>
    private static Process StartSnmpd(string config, int port)
    {
        var dir = Path.Combine(Path.GetTempPath(), "britelio-tests", "snmpd-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "snmpd.conf"), config);
        // -f keeps snmpd in the foreground so Kill can end it, -Lf /dev/null discards its log, and
        // -C with -c reads only the given file. It listens on PrinterHost only.
        var info = new ProcessStartInfo("snmpd", $"-f -Lf /dev/null -C -c {dir}/snmpd.conf udp:{PrinterHost}:{port}") { UseShellExecute = false };
        // Keeps the persistent state that createUser produces inside the temporary folder.
        info.Environment["SNMP_PERSISTENT_DIR"] = dir;
        info.Environment["MIBS"] = "";
        var process = Process.Start(info);
        // There is no readiness check; the 700 ms pause gives snmpd time to bind before queries.
        Thread.Sleep(700);
        return process;
    }

    private static string Snmpget(string args) =>
        Process.Start(new ProcessStartInfo("snmpget", "-m '' -t 1 -r 0 -Oqv " + args) { RedirectStandardOutput = true })!.StandardOutput.ReadToEnd().Trim();

    /// <summary>
    /// With snmpConfig null the printer has no settings of its own and the manager defaults apply.
    /// </summary>
    private static object PrinterAt(string address, object snmpConfig = null, string backend = "Socket") =>
        new { PrnName = "Office", Address = new { Computer = address, Backend = backend }, SnmpConfig = snmpConfig };

    [Fact]
    public async Task AgentSettingsAreStoredWrittenAndTheAgentRestarted()
    {
        using var factory = Factory(out var agentFile);
        var client = await factory.SignedInClient();
        var restarts = AgentRequests("restart");

        await Run(client, "api/v1/SnmpAgent/SetV1AgentConfig", new { V1Enabled = true, V1Config = new { Community = "hubread", WriteRight = true } });
        var v1 = await Json(await client.GetAsync("api/v1/SnmpAgent/GetV1AgentConfig"));
        Assert.Equal("hubread", (string)v1["Community"]);
        // WriteRight was sent as true, yet the stored configuration must report false.
        Assert.False((bool)v1["WriteRight"]);
        // Each set must cause exactly one restart request.
        Assert.Equal(restarts + 1, AgentRequests("restart"));

        await Run(client, "api/v1/SnmpAgent/SetV3AgentConfig", new { V3Enabled = true, V3Config = new { UserName = "hubuser", AuthPassword = "auth-pass-1", PrivPassword = "priv-pass-1" } });
        Assert.Equal("hubuser", (string)(await Json(await client.GetAsync("api/v1/SnmpAgent/GetV3AgentConfig")))["UserName"]);
        var written = File.ReadAllText(agentFile);
        Assert.Contains("rocommunity hubread default", written);
        Assert.Contains("rouser hubuser priv", written);

        // The written configuration works for a real agent, with both versions.
        var port = FreeUdpPort();
        using (var agent = StartSnmpd(written, port))
        {
            try
            {
                Assert.NotEmpty(Snmpget($"-v2c -c hubread {PrinterHost}:{port} .1.3.6.1.2.1.1.1.0"));
                // authPriv with SHA and AES means the written file must have created hubuser with
                // both passwords.
                Assert.NotEmpty(Snmpget($"-v3 -u hubuser -l authPriv -a SHA -A auth-pass-1 -x AES -X priv-pass-1 {PrinterHost}:{port} .1.3.6.1.2.1.1.1.0"));
            }
            finally { agent.Kill(); }
        }

        var stops = AgentRequests("stop");
        await Run(client, "api/v1/SnmpAgent/SetAgentConfig", new { V1Enabled = false, V3Enabled = false });
        var both = await Json(await client.GetAsync("api/v1/SnmpAgent/GetAgentConfig"));
        Assert.False((bool)both["V1Enabled"] || (bool)both["V3Enabled"]);
        Assert.DoesNotContain("community", File.ReadAllText(agentFile));
        // Greater than, not exactly one more, because the log may gain more than one stop.
        Assert.True(AgentRequests("stop") > stops);
    }

    [Fact]
    public async Task ManagerDefaultsAreStoredAndTheProxyIsAppliedToTheAgent()
    {
        using var factory = Factory(out var agentFile);
        var client = await factory.SignedInClient();

        await Run(client, "api/v1/SnmpManager/SetGlobalSnmpConfig", new { V1Enabled = true, V1Config = new { Community = "printers" }, Port = 1161, ProxyEnabled = true });
        var defaults = await Json(await client.GetAsync("api/v1/SnmpManager/GetGlobalSnmpConfig"));
        Assert.Equal("printers", (string)defaults["V1Config"]["Community"]);
        Assert.Equal(1161, (int)defaults["Port"]);
        // ProxyEnabled sent with the global defaults is not stored; only SetDefaultProxy changes
        // it.
        Assert.False((bool)defaults["ProxyEnabled"]);

        await Run(client, "api/v1/SnmpManager/SetDefaultProxy", new { IsEnabled = true });
        var proxy = await Json(await client.GetAsync("api/v1/SnmpManager/GetDefaultProxy"));
        Assert.True((bool)proxy["IsEnabled"]);
        // The agent stays disabled, yet the proxy still puts its lines into the agent file.
        Assert.False((bool)proxy["IsAgentEnabled"]);
        Assert.Contains("master agentx", File.ReadAllText(agentFile));
        await Run(client, "api/v1/SnmpManager/SetDefaultProxy", new { IsEnabled = false });
        Assert.DoesNotContain("agentx", File.ReadAllText(agentFile));
    }

    [Fact]
    public async Task MonitoringAsksThePrinterWithItsOwnSettingsOrTheDefaults()
    {
        var port = FreeUdpPort();
        // The printer answers v1 with community "printers" and v3 for user "monitor" with SHA
        // authentication and no privacy.
        using var printer = StartSnmpd("rocommunity printers\ncreateUser monitor SHA monitor-pass\nrouser monitor auth\n" +
            "sysDescr Stand-in Printer\noverride .1.3.6.1.2.1.25.3.5.1.1.1 integer 3\n" +
            // A name that snmpget prints on two lines; the values after it keep their own names.
            "override .1.3.6.1.2.1.1.5.0 octet_str 0x6c6f6262792d7072696e7465722d30370d0a\n", port);
        try
        {
            // Created inside try so snmpd is killed even if setup fails.
            using var factory = Factory(out _);
            var client = await factory.SignedInClient();
            // Points the manager defaults at the port snmpd listens on.
            await Run(client, "api/v1/SnmpManager/SetGlobalSnmpConfig", new { V1Enabled = true, V1Config = new { Community = "printers" }, Port = port });

            var response = await client.PostAsJsonAsync("api/v1/PrinterMonitoring/SNMPGET", PrinterAt(PrinterHost));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var values = await Json(response);
            Assert.Equal("Stand-in Printer", (string)values["Description"]);
            // The name keeps its trailing CR LF, and the following values still land under their
            // own keys.
            Assert.Equal("lobby-printer-07\r\n", (string)values["Name"]);
            Assert.Equal("3", (string)values["PrinterStatus"]);

            // V1 is off and only an auth password is given, so the answer must come from these
            // per-printer v3 settings.
            var own = new { V1Enabled = false, V3Enabled = true, V3Config = new { UserName = "monitor", AuthPassword = "monitor-pass" }, Port = port };
            Assert.Equal("Stand-in Printer", (string)(await Json(await client.PostAsJsonAsync("api/v1/PrinterMonitoring/SNMPGET", PrinterAt(PrinterHost, own))))["Description"]);
        }
        finally { printer.Kill(); }
    }

    [Fact]
    public async Task MonitoringAnswersNoContentWhenThereIsNothingToAsk()
    {
        using var factory = Factory(out _);
        var client = await factory.SignedInClient();
        // Five cases: a non-Socket backend, a blank address, a host under the reserved .invalid
        // domain, a loopback address, and the printer's address with a port nothing listens on.
        foreach (var printer in new[] { PrinterAt(PrinterHost, backend: "NetworkUnix"), PrinterAt(" "), PrinterAt("no-such-host.invalid"), PrinterAt("127.0.0.1"), PrinterAt(PrinterHost, new { Port = FreeUdpPort() }) })
            Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsJsonAsync("api/v1/PrinterMonitoring/SNMPGET", printer)).StatusCode);
    }

    [Fact]
    public async Task AgentStringsOverTheLimitOrWithBlanksAreRefusedBeforeQueueing()
    {
        using var factory = Factory(out _);
        var client = await factory.SignedInClient();
        // One community is 1001 characters; the other has a line break.
        foreach (var community in new[] { new string('c', 1001), "public\nextend x /bin/sh" })
        {
            var response = await client.PostAsJsonAsync("api/v1/SnmpAgent/SetV1AgentConfig", new { V1Enabled = true, V1Config = new { Community = community } });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }
        // No task exists, so both were refused before queueing.
        Assert.Empty(await Json(await client.GetAsync("api/v1/Tasks/GetTasks")));
    }

    [Fact]
    public async Task TheAgentIsNotOfferedUnderTypeC()
    {
        // No agent file path is set here; the Theme setting alone decides.
        using var factory = new ServiceFactory(new Dictionary<string, string> { ["Theme"] = "TypeC" });
        var client = await factory.SignedInClient();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/v1/SnmpAgent/GetAgentConfig")).StatusCode);
        // Manager endpoints stay available under TypeC.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/v1/SnmpManager/GetDefaultProxy")).StatusCode);
    }

    [Fact]
    public async Task AnEnabledVersionNeedsItsCredentials()
    {
        using var factory = Factory(out _);
        var client = await factory.SignedInClient();
        // "short" has five characters and no privacy password is given; the request is queued and
        // fails as a task.
        var result = await Run(client, "api/v1/SnmpAgent/SetV3AgentConfig", new { V3Enabled = true, V3Config = new { UserName = "hubuser", AuthPassword = "short" } });
        Assert.True((bool)result["HasFailed"]);
        Assert.Equal("ERROR_SNMP_PASSWORD_LENGTH", (string)result["Errors"][0]);
        // The failed task leaves V3 disabled.
        Assert.False((bool)(await Json(await client.GetAsync("api/v1/SnmpAgent/GetAgentConfig")))["V3Enabled"]);
    }
}
