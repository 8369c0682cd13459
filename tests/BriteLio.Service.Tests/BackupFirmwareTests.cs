using System.Net;
using System.Net.Http.Json;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;
using static BriteLio.Service.Tests.ServiceFactory;

namespace BriteLio.Service.Tests;

public class BackupFirmwareTests
{
    /// <summary>
    /// DEVICE_STATE overrides the folder. Otherwise it is stubs/device/state, five directories
    /// above the test output folder, where the installed image is read back.
    /// </summary>
    private static readonly string Installed = Path.Combine(Environment.GetEnvironmentVariable("DEVICE_STATE")
        ?? Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/device/state")), "firmware-installed.img");

    private static async Task<JToken> WaitFor(HttpClient client, HttpResponseMessage queued)
    {
        Assert.Equal(HttpStatusCode.OK, queued.StatusCode);
        var task = await Json(queued);
        // Up to 100 polls, 100 ms apart, so about 10 s before giving up with TimeoutException.
        for (var i = 0; i < 100; i++)
        {
            var result = await Json(await client.GetAsync($"api/v1/Tasks/GetResult?TaskId={task["TaskId"]}"));
            if ((bool)result["HasCompleted"])
                return result;
            await Task.Delay(100);
        }
        throw new TimeoutException();
    }

    private static Task<HttpResponseMessage> Upload(HttpClient client, string url, byte[] file) =>
        client.PostAsync(url, new MultipartFormDataContent { { new ByteArrayContent(file), "file", "upload.bin" } });

    /// <summary>
    /// Each factory gets its own firmware file under a new GUID folder, so tests never share it.
    /// The default versions URL uses port 1, where nothing answers.
    /// </summary>
    private static ServiceFactory Factory(string versionsUrl = "http://127.0.0.1:1/versions") => new ServiceFactory(new()
    {
        ["FirmwareVersionsUrl"] = versionsUrl,
        ["FirmwareUpdateBinaryPath"] = Path.Combine(Path.GetTempPath(), "britelio-tests", Guid.NewGuid().ToString("N"), "firmware.bin"),
    });

    /// <summary>An update server: three versions (one older, one for another theme) and an image.</summary>
    private static async Task<WebApplication> UpdateServer()
    {
        var builder = WebApplication.CreateBuilder();
        // Port 0 lets the system pick a free port, and Urls then holds the bound address.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var app = builder.Build();
        // The tests expect 1.1.0, so 0.9.0 loses for being older and 9.0.0 for carrying another
        // theme. DownloadUrl is built from the request host, so it points back to this server on
        // its chosen port.
        app.MapGet("/versions", (HttpRequest r) => Results.Text("[{\"Version\":\"0.9.0\"},{\"Version\":\"9.0.0\",\"Themes\":[\"OB\"]}," +
            $"{{\"Version\":\"1.1.0\",\"DownloadUrl\":\"http://{r.Host}/image\",\"Themes\":[\"TP\"]}}]", "application/json"));
        app.MapGet("/image", () => Results.Bytes(Encoding.ASCII.GetBytes("image 1.1.0")));
        await app.StartAsync();
        return app;
    }

    [Fact]
    public async Task ExportThenImportRestoresTheConfigurationWithoutSecrets()
    {
        using var factory = Factory();
        var client = await factory.SignedInClient();
        await client.PostAsJsonAsync("api/v1/Logs/SetLogConfig", new { DebugEnabled = true, SyslogServer = "192.0.2.5" });

        var export = await client.GetAsync("api/v1/System/Export");
        var file = await export.Content.ReadAsByteArrayAsync();
        var backup = JToken.Parse(Encoding.UTF8.GetString(file));
        // Reset after exporting, so the import has something visible to restore.
        await client.PostAsJsonAsync("api/v1/Logs/SetLogConfig", new { DebugEnabled = false, SyslogServer = "" });
        var result = await WaitFor(client, await Upload(client, "api/v1/System/Import", file));

        Assert.Equal($"Backup-{DateTime.UtcNow:yyyy-MM-dd}.json", export.Content.Headers.ContentDisposition.FileName.Trim('"'));
        Assert.Equal("", (string)backup["Security"]["Password"]);
        Assert.Equal("", (string)backup["Security"]["HashedPassword"]);
        Assert.Equal("", (string)backup["EzeepRefreshToken"]);
        Assert.False((bool)result["HasFailed"]);
        Assert.Equal("192.0.2.5", (string)(await Json(await client.GetAsync("api/v1/Logs/GetLogConfig")))["SyslogServer"]);
        // A blank hash keeps the current password.
        Assert.Equal(HttpStatusCode.Accepted, (await client.PostAsJsonAsync("api/v1/Security/Token", new { Password = "Secret-1" })).StatusCode);
    }

    [Fact]
    public async Task BackupWithSecretsCarriesThePasswordToAnotherDevice()
    {
        using var first = Factory();
        // Signed in with Other-2. Only the hash travels: Password stays blank in the file, yet the
        // second device accepts Other-2 after the import.
        var backup = await Json(await (await first.SignedInClient("Other-2")).GetAsync("api/v1/System/Export?exportWithSecrets=true"));
        using var second = Factory();
        var client = await second.SignedInClient();

        var result = await WaitFor(client, await client.PostAsync("api/v1/System/ImportBackup",
            new StringContent(backup.ToString(), Encoding.UTF8, "application/json")));

        Assert.Equal("", (string)backup["Security"]["Password"]);
        Assert.False((bool)result["HasFailed"]);
        Assert.Equal(HttpStatusCode.Accepted, (await client.PostAsJsonAsync("api/v1/Security/Token", new { Password = "Other-2" })).StatusCode);
    }

    [Fact]
    public async Task OldSnmpBackupIsBroughtToTodaysForm()
    {
        using var factory = Factory();
        var client = await factory.SignedInClient();
        // Old form: the misspelled Findpritner section and a V1 list of community strings. The
        // import keeps the first string as the single Community and drops the rest.
        var old = "{\"Security\":{},\"Findpritner\":{\"IsActive\":false},\"SnmpManager\":{\"V1Config\":{\"CommunityStrings\":[{\"Community\":\"oldcomm\"},{\"Community\":\"lost\"}]}," +
            "\"V3Config\":{\"Configurations\":[]}}}";

        var result = await WaitFor(client, await Upload(client, "api/v1/System/Import", Encoding.UTF8.GetBytes(old)));

        Assert.False((bool)result["HasFailed"]);
        Assert.Equal("oldcomm", (string)(await Json(await client.GetAsync("api/v1/SnmpManager/GetGlobalSnmpConfig")))["V1Config"]["Community"]);
        Assert.False((bool)(await Json(await client.GetAsync("api/v1/System/Export")))["FindPrinter"]["IsActive"]);
    }

    [Fact]
    public async Task InputThatIsNotABackupIsRefused()
    {
        using var factory = Factory();
        var client = await factory.SignedInClient();

        // Neither plain text nor JSON without backup sections is queued; both answer 400 at once.
        foreach (var input in new[] { "not a backup", "{\"Something\":1}" })
        {
            var response = await Upload(client, "api/v1/System/Import", Encoding.UTF8.GetBytes(input));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("ERROR_BACKUP_DATA_INVALID", (string)(await Json(response))["general"][0]);
        }
    }

    [Fact]
    public async Task UploadedImageIsInstalledAndTheDeviceReboots()
    {
        using var factory = Factory();
        var client = await factory.SignedInClient();

        var result = await WaitFor(client, await Upload(client, "api/v1/System/UploadFirmwareImage", Encoding.ASCII.GetBytes("image 2.0")));

        Assert.False((bool)result["HasFailed"]);
        // The installed image lands in the device state folder, and IsRestarting shows the reboot
        // that follows.
        Assert.Equal("image 2.0", File.ReadAllText(Installed));
        Assert.True((bool)(await Json(await client.GetAsync("api/v1/Version/GetConfig")))["IsRestarting"]);
    }

    [Fact]
    public async Task EmptyImageIsRefused()
    {
        using var factory = Factory();
        var client = await factory.SignedInClient();

        // An empty upload is refused before any task is queued.
        var response = await Upload(client, "api/v1/System/UploadFirmwareImage", Array.Empty<byte>());

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("ERROR_FIRMWARE_UPDATE_FAILED", (string)(await Json(response))["general"][0]);

        // An empty image on the device fails at the update tool, and the status is not left restarting.
        var empty = Path.Combine(factory.DataPath, "empty.bin");
        File.WriteAllBytes(empty, Array.Empty<byte>());
        // The body is the path as a JSON string. This failure comes back in the task's Errors, not
        // as a 400.
        var local = await WaitFor(client, await client.PostAsJsonAsync("api/v1/System/PerformUpdateLocal", empty));
        Assert.Equal("ERROR_FIRMWARE_UPDATE_FAILED", (string)local["Errors"][0]);
        Assert.False((bool)(await Json(await client.GetAsync("api/v1/Version/GetConfig")))["IsRestarting"]);
    }

    [Fact]
    public async Task UnreachableDownloadUrlIsRefused()
    {
        using var factory = Factory();
        var client = await factory.SignedInClient();

        // Nothing answers there, so the download fails while the request is still being checked,
        // giving a 400 keyed on DownloadUrl.
        var response = await client.PostAsJsonAsync("api/v1/System/DownloadFirmwareImage", new { DownloadUrl = "http://127.0.0.1:1/image" });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("ERROR_FIRMWARE_DOWNLOAD_FAILED", (string)(await Json(response))["DownloadUrl"][0]);
    }

    [Fact]
    public async Task NewestApplicableVersionIsOfferedAndItsImageInstalled()
    {
        await using var server = await UpdateServer();
        using var factory = Factory(server.Urls.First() + "/versions");
        var client = await factory.SignedInClient();

        var entry = await Json(await client.GetAsync("api/v1/System/GetAvailableFirmwareUpdateFresh"));
        var result = await WaitFor(client, await client.PostAsJsonAsync("api/v1/System/DownloadFirmwareImage", new { DownloadUrl = (string)entry["DownloadUrl"] }));

        Assert.Equal("1.1.0", (string)entry["Version"]);
        Assert.False((bool)result["HasFailed"]);
        Assert.Equal("image 1.1.0", File.ReadAllText(Installed));
    }

    [Fact]
    public async Task CacheAnswersAndIsRefreshedOnlyWhenStale()
    {
        await using var server = await UpdateServer();
        using var factory = Factory(server.Urls.First() + "/versions");
        var cache = Path.Combine(factory.DataPath, "firmware-versions.json");
        // Written before the first request starts the service, so the cached endpoint answers from
        // this file and not from the server's 1.1.0.
        File.WriteAllText(cache, "[{\"Version\":\"1.0.5\"}]");
        var client = await factory.SignedInClient();

        var fresh = await Json(await client.GetAsync("api/v1/System/GetAvailableFirmwareUpdateCached"));
        // The pause gives a background refresh time to happen. The file must stay as written,
        // because a fresh cache is not fetched again.
        await Task.Delay(300);
        var unchanged = File.ReadAllText(cache);
        // Backdating by two days makes the cache stale without waiting, yet the next read still
        // answers from the file.
        File.SetLastWriteTimeUtc(cache, DateTime.UtcNow.AddDays(-2));
        var stale = await Json(await client.GetAsync("api/v1/System/GetAvailableFirmwareUpdateCached"));
        JToken refreshed = null;
        // Stale reads keep answering the cached 1.0.5 while a refresh runs in the background. So
        // this polls up to 50 times, 100 ms apart (about 5 s), until 1.1.0 shows. The delay sits
        // in the iterator, so it runs after each attempt.
        for (var i = 0; i < 50 && (string)refreshed?["Version"] != "1.1.0"; i++, await Task.Delay(100))
            refreshed = await Json(await client.GetAsync("api/v1/System/GetAvailableFirmwareUpdateCached"));

        Assert.Equal("1.0.5", (string)fresh["Version"]);
        Assert.Contains("1.0.5", unchanged);
        Assert.Equal("1.0.5", (string)stale["Version"]);
        Assert.Equal("1.1.0", (string)refreshed["Version"]);

        // A refresh that the server refuses leaves the daily schedule running.
        using var refused = Factory(server.Urls.First() + "/missing");
        var service = refused.Services.GetRequiredService<BriteLio.Service.Services.FirmwareVersionsCacheService>();
        // ExecuteTask completes if the background loop ends. It must still be running after up to
        // 2 s, despite the 404 from /missing.
        await Task.WhenAny(service.ExecuteTask, Task.Delay(2000));
        Assert.False(service.ExecuteTask.IsCompleted);
    }
}
