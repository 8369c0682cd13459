/*
 * Exercises the personal printing endpoints: storing the mapping and changing its parts one at a
 * time, refusing an unsuitable certificate, probing server versions, listing card readers and
 * reading the activity record. Each test builds its own ServiceFactory, and where device or
 * certificate data is needed it writes files into a fresh temp folder and passes that path as a
 * setting. Mapping builds the body that both SetConfig and CheckServerVersion take.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using BriteLio.Common.Certificates;
using Xunit;
using static BriteLio.Service.Tests.ServiceFactory;

namespace BriteLio.Service.Tests;

public class PersonalPrintingTests
{

    /// <summary>
    /// Three parts: servers with an optional certificate thumbprint, two readers and a pull
    /// printing URL; the first test replaces the last two separately.
    /// </summary>
    private static object Mapping(string thumbprint, params string[] servers) => new
    {
        PersonalPrinting = new { Servers = servers, Settings = new { CertificateThumbprint = thumbprint } },
        Readers = new[] { new { Name = "Reader A" }, new { Name = "Reader B" } },
        PullPrinting = new { Uri = "https://pull.example/old" },
    };

    private static int FreePort()
    {
        // Port 0 asks the system for any free port; it is released at once, so the number is only
        // free until something else takes it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task MappingIsStoredAndItsPartsChangeAlone()
    {
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();

        (await client.PostAsJsonAsync("api/v1/PersonalPrinting/SetConfig", Mapping(null, "https://pp1", "https://pp2"))).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync("api/v1/PersonalPrinting/Reader", new[] { new { Name = "Reader C" } })).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync("api/v1/PersonalPrinting/PullPrintingUrl", new { Uri = "https://pull.example/new" })).EnsureSuccessStatusCode();

        var config = await Json(await client.GetAsync("api/v1/PersonalPrinting/GetConfig"));
        // Servers survive the later Reader and PullPrintingUrl calls, so each of those changes
        // only its own part.
        Assert.Equal(new[] { "https://pp1", "https://pp2" }, config["PersonalPrinting"]["Servers"].Values<string>());
        // Reader C alone shows the Reader call replaced the whole list rather than adding to it.
        Assert.Equal(new[] { "Reader C" }, config["Readers"].Select(r => (string)r["Name"]));
        Assert.Equal("https://pull.example/new", (string)config["PullPrinting"]["Uri"]);
    }

    [Fact]
    public async Task ClientCertificateAsServerCertificateIsRefusedAndNothingStored()
    {
        var store = Path.Combine(Path.GetTempPath(), "britelio-tests", Guid.NewGuid().ToString("N"));
        using var factory = new ServiceFactory(new Dictionary<string, string> { ["CertificateStorePath"] = store });
        var client = await factory.SignedInClient();
        using var key = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=client", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // Written to the store folder the service reads, so the thumbprint sent below can be found
        // there.
        new CertificateFolderStore(store).Add(certificate);

        var response = await client.PostAsJsonAsync("api/v1/PersonalPrinting/SetConfig", Mapping(certificate.Thumbprint, "https://pp1"));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The error is keyed by the field name and the reply body is the usual validation map.
        Assert.Equal("FAILED_CERTIFICATE_SERVER", (string)(await Json(response))["CertificateThumbprint"][0]);
        var config = await Json(await client.GetAsync("api/v1/PersonalPrinting/GetConfig"));
        // Servers still empty shows no part of the refused mapping was stored.
        Assert.Empty(config["PersonalPrinting"]["Servers"]);
    }

    [Fact]
    public async Task ServerCheckAnswersEachServerAndADownOneHasNoVersion()
    {
        var port = FreePort();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        // Answers exactly one request: the version path of server a gets a JSON body with 200, any
        // other path an empty 404.
        var answering = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            var body = context.Request.Url.AbsolutePath == "/pp/a/api/version" ? "{\"version\":\"4.2.0\",\"activated\":true}" : "";
            context.Response.StatusCode = body == "" ? 404 : 200;
            await context.Response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(body));
            context.Response.Close();
        });
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();
        var up = $"http://127.0.0.1:{port}/pp/a";
        // A second free port with no listener, so this server cannot be reached.
        var down = $"http://127.0.0.1:{FreePort()}/pp/b";

        // The reply keeps the request order, one entry per server, which the indexes below depend
        // on.
        var result = await Json(await client.PostAsJsonAsync("api/v1/PersonalPrinting/CheckServerVersion", Mapping(null, up, down)));

        // Awaited afterwards so the listener's request has really been served and any exception in
        // it surfaces.
        await answering;
        var servers = result["Servers"];
        Assert.Equal(up, (string)servers[0]["Url"]);
        // Version and activation come from the JSON answered at the server URL plus /api/version.
        Assert.Equal("4.2.0", (string)servers[0]["Version"]);
        Assert.True((bool)servers[0]["Activated"]);
        Assert.Equal(down, (string)servers[1]["Url"]);
        Assert.Null((string)servers[1]["Version"]);
        // An unreachable server is listed with a null version and Activated false instead of
        // failing the whole check.
        Assert.False((bool)servers[1]["Activated"]);
    }

    [Fact]
    public async Task RefreshReaderListsTheDevicesCardReaders()
    {
        var tools = Path.Combine(Path.GetTempPath(), "britelio-tests", Guid.NewGuid().ToString("N"));
        // The pcsc state folder must exist before the readers file is written into it.
        Directory.CreateDirectory(Path.Combine(tools, "state", "pcsc"));
        var stub = Path.Combine(RepositoryRoot(), "stubs", "device", "pcsc_scan");
        File.Copy(stub, Path.Combine(tools, "pcsc_scan"));
        // One reader name per line, returned in file order.
        File.WriteAllText(Path.Combine(tools, "state", "pcsc", "readers"), "ACS ACR122U 00 00\nElatec TWN4 00 00\n");
        using var factory = new ServiceFactory(new Dictionary<string, string> { ["DeviceToolsPath"] = tools });
        var client = await factory.SignedInClient();

        var readers = await Json(await client.GetAsync("api/v1/PersonalPrinting/RefreshReader"));

        Assert.Equal(new[] { "ACS ACR122U 00 00", "Elatec TWN4 00 00" }, readers.Select(r => (string)r["Name"]));
    }

    [Fact]
    public async Task ActivityIsReadFromTheServiceRecord()
    {
        var record = Path.Combine(Path.GetTempPath(), "britelio-tests", Guid.NewGuid().ToString("N"), "activity.log");
        Directory.CreateDirectory(Path.GetDirectoryName(record));
        // Entries are tab-separated time, reader and message; the second line has no tabs and is
        // skipped, leaving one entry.
        File.WriteAllText(record, "2026-05-01T10:00:00Z\tReader A\tcard 0815 released 2 jobs\nnot an entry\n");
        using var factory = new ServiceFactory(new Dictionary<string, string> { ["PersonalPrintingActivityFilePath"] = record });
        var client = await factory.SignedInClient();

        var entries = (await Json(await client.GetAsync("api/v1/PersonalPrinting/GetActivity")))["Entries"];

        var entry = Assert.Single(entries);
        Assert.Equal("Reader A", (string)entry["Reader"]);
        Assert.Equal("card 0815 released 2 jobs", (string)entry["Message"]);
        // The time is compared in UTC, whatever DateTimeKind the JSON reader gave it.
        Assert.Equal(new DateTime(2026, 5, 1, 10, 0, 0, DateTimeKind.Utc), ((DateTime)entry["Time"]).ToUniversalTime());
    }

    private static string RepositoryRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the build output folder until one holds stubs/device.
        while (!Directory.Exists(Path.Combine(directory.FullName, "stubs", "device")))
            directory = directory.Parent;
        return directory.FullName;
    }
}
