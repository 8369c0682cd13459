/*
 * Tests the general device settings: translations, time, log settings and log files, DalroTo
 * ports, SSL certificate selection, proxy, reboot and factory reset. Besides the HTTP API, tests
 * reach into factory.Services for ISettings, ITaskManager, Translations and IHost to check effects
 * the API doesn't show. Reboots counts lines of a reboot record under DeviceToolsPath, and tests
 * compare it before and after an action to see exactly one more reboot. Finish waits for a queued
 * task through ITaskManager instead of polling HTTP.
 */
using System.Net;
using System.Net.Http.Json;
using BriteLio.Common.Tasks;
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Tasks;
using BriteLio.Transport.Translation;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;
using static BriteLio.Service.Tests.ServiceFactory;

namespace BriteLio.Service.Tests;

public class GeneralSettingsTests
{

    /// <summary>
    /// Each call gets a new Guid folder; the folder isn't created here, callers create it.
    /// </summary>
    private static string Temp(string name) => Path.Combine(Path.GetTempPath(), "britelio-tests", Guid.NewGuid().ToString("N"), name);

    /// <summary>
    /// Counts lines of the reboot record, or 0 if the file doesn't exist yet.
    /// </summary>
    private static int Reboots(ServiceFactory factory)
    {
        var record = Path.Combine(factory.Services.GetRequiredService<ISettings>().DeviceToolsPath, "state", "reboot");
        return File.Exists(record) ? File.ReadAllLines(record).Length : 0;
    }

    /// <summary>
    /// Loops until WaitFor returns true, with no upper bound on attempts.
    /// </summary>
    private static async Task Finish(ServiceFactory factory, HttpResponseMessage response)
    {
        var task = (await Json(response)).ToObject<TaskReference>();
        while (!await factory.Services.GetRequiredService<ITaskManager>().WaitFor(task, null)) { }
    }

    [Fact]
    public async Task TranslationsAreServedWithTheAccessPointLifetimeFilledIn()
    {
        using var factory = new ServiceFactory();
        // No sign-in: translations are readable anonymously.
        var client = factory.CreateClient();

        var languages = await Json(await client.GetAsync("api/v1/Translation/GetLanguages"));
        Func<string, Task<JToken>> table = async language => await Json(await client.GetAsync("api/v1/Translation/GetTranslations?language=" + language));
        var german = await table("de");

        Assert.Equal(new[] { "de", "en" }, languages.Values<string>());
        // The German text of this key must contain "30", the access point lifetime filled in.
        Assert.Contains("30", (string)german["WLAN_AP_HINT_2"]);
        // An unknown language code gets the English table.
        Assert.Equal(await table("en"), await table("xx"));
    }

    [Fact]
    public void EveryLanguageHasEveryTranslationKey()
    {
        using var factory = new ServiceFactory();
        var translations = factory.Services.GetRequiredService<Translations>();
        foreach (var language in translations.Languages)
        {
            // Sorted key lists are compared with English, so no language has extra or missing
            // keys; every TranslationKey name and WLAN_AP_HINT_2 must also be present.
            var keys = JObject.Parse(translations.GetTranslations(language)).Properties().Select(p => p.Name).Order();
            Assert.Equal(JObject.Parse(translations.GetTranslations("en")).Properties().Select(p => p.Name).Order(), keys);
            Assert.All(Enum.GetNames<TranslationKey>().Append("WLAN_AP_HINT_2"), key => Assert.Contains(key, keys));
        }
    }

    [Fact]
    public async Task TimePartsAreStoredSeparately()
    {
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();

        (await client.PostAsJsonAsync("api/v1/Time/SetTimeNtp", new { UseNtp = true, Server = "ntp.example" })).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync("api/v1/Time/SetTimeSys", new { TimeZone = "Europe/Berlin" })).EnsureSuccessStatusCode();

        // NTP and system time were set by separate calls; both values survive, so neither call
        // overwrites the other part.
        var config = await Json(await client.GetAsync("api/v1/Time/GetConfig"));
        Assert.Equal("ntp.example", (string)config["Ntp"]["Server"]);
        Assert.Equal("Europe/Berlin", (string)config["Sys"]["TimeZone"]);
    }

    [Fact]
    public async Task LogConfigIsStoredAndLogLinesComeNewestFirst()
    {
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();
        // Appends 60 numbered lines to the service log.
        File.AppendAllLines(factory.LogFilePath, Enumerable.Range(1, 60).Select(i => $"line {i}"));

        (await client.PostAsJsonAsync("api/v1/Logs/SetLogConfig", new { DebugEnabled = true, SyslogServer = "syslog.example" })).EnsureSuccessStatusCode();
        var config = await Json(await client.GetAsync("api/v1/Logs/GetLogConfig"));
        var lines = (await Json(await client.GetAsync("api/v1/Logs/GetData")))["Lines"].Values<string>().ToList();

        Assert.Equal("syslog.example", (string)config["SyslogServer"]);
        Assert.Equal(50, lines.Count);
        Assert.True(lines.IndexOf("line 60") < lines.IndexOf("line 59"));
        Assert.DoesNotContain("line 1", lines);
    }

    [Fact]
    public async Task DeleteClearsTheLogsAndSkipsNamesOutsideTheFolder()
    {
        // The syslog file, its rotated ".1" sibling and "messages" share one folder; "../outside"
        // resolves to the parent folder.
        var syslog = Temp("syslog");
        var folder = Path.GetDirectoryName(syslog);
        var outside = Path.Combine(folder, "..", "outside");
        Directory.CreateDirectory(folder);
        foreach (var file in new[] { syslog, syslog + ".1", Path.Combine(folder, "messages"), outside })
            File.WriteAllText(file, "old");
        // Additional names are comma-separated and taken relative to the syslog folder.
        using var factory = new ServiceFactory(new() { ["ExternalSyslogFilePath"] = syslog, ["ExternalSyslogAdditionalFileNames"] = "messages,../outside" });
        var client = await factory.SignedInClient();

        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync("api/v1/Logs/Delete", null)).StatusCode);

        // All three files in the folder are emptied; the name leading outside it is left
        // untouched.
        Assert.Equal("", File.ReadAllText(syslog) + File.ReadAllText(syslog + ".1") + File.ReadAllText(Path.Combine(folder, "messages")));
        Assert.Equal("old", File.ReadAllText(outside));
        Assert.DoesNotContain("Token", File.ReadAllText(factory.LogFilePath));
    }

    [Fact]
    public async Task FailedTruncationAnswersLogsDeleteFailed()
    {
        // Not even root can truncate a sysctl file.
        using var factory = new ServiceFactory(new() { ["ExternalSyslogFilePath"] = "/proc/sys/kernel/ostype", ["ExternalSyslogAdditionalFileNames"] = "" });
        var client = await factory.SignedInClient();

        // Truncation of a /proc/sys file fails, and the whole delete answers 400.
        var response = await client.PostAsync("api/v1/Logs/Delete", null);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("LOGS_DELETE_FAILED_DESC", (string)(await Json(response))["general"][0]);
    }

    [Fact]
    public async Task LogIsDownloadedAsDatedAttachment()
    {
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();

        // tail=2 returns two lines, split on CRLF; the file name holds the current UTC date.
        var response = await client.GetAsync("api/v1/Logs/Download?tail=2");

        Assert.Equal($"MibeZa-{DateTime.UtcNow:yyyy-MM-dd}.log", response.Content.Headers.ContentDisposition.FileName);
        Assert.Equal(2, (await response.Content.ReadAsStringAsync()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Length);
    }

    [Fact]
    public async Task DalroToPortsAreStoredAndAConflictIsRefused()
    {
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();

        (await client.PostAsJsonAsync("api/v1/DalroTo/SetDefConfig", new { Port = 5000 })).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync("api/v1/DalroTo/SetConConfig", new[] { new { Port = 5001 }, new { Port = 5002 } })).EnsureSuccessStatusCode();
        // 5000 is already the default port, so a connection entry on it is refused and the default
        // is left unchanged.
        var conflict = await client.PostAsJsonAsync("api/v1/DalroTo/SetConConfig", new[] { new { Port = 5000 } });

        Assert.Equal(HttpStatusCode.BadRequest, conflict.StatusCode);
        Assert.Equal("ERROR_DALROTO_PORT_CONFLICT", (string)(await Json(conflict))["general"][0]);
        Assert.Equal(5000, (int)(await Json(await client.GetAsync("api/v1/DalroTo/GetDefConfig")))["Port"]);
        Assert.Equal(new[] { 5001 }, (await Json(await client.GetAsync("api/v1/DalroTo/GetConConfig"))).Select(c => (int)c["Port"]));
    }

    /// <summary>
    /// Writes a PEM file named by thumbprint into the folder, holding the certificate and, if
    /// asked, the PKCS#8 private key; the key is exported before the RSA object is disposed.
    /// </summary>
    private static string StoreCertificate(string store, bool withKey)
    {
        using var rsa = System.Security.Cryptography.RSA.Create(2048);
        var cert = new System.Security.Cryptography.X509Certificates.CertificateRequest("CN=ssl", rsa, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        Directory.CreateDirectory(store);
        File.WriteAllText(Path.Combine(store, cert.Thumbprint + ".pem"), cert.ExportCertificatePem() + "\n" + (withKey ? rsa.ExportPkcs8PrivateKeyPem() : ""));
        return cert.Thumbprint;
    }

    [Fact]
    public async Task SslSelectionNeedsAStoredCertificateWithPrivateKey()
    {
        using var factory = new ServiceFactory();
        var withKeyThumbprint = StoreCertificate(Path.Combine(factory.DataPath, "certificates"), true);
        var withoutKey = StoreCertificate(Path.Combine(factory.DataPath, "certificates"), false);
        var client = await factory.SignedInClient();

        // The filter returns only the certificate stored with its key.
        var withKey = await Json(await client.PostAsJsonAsync("api/v1/SslConfig/GetCertificateEntriesFilteredBy", new { HasPrivateKey = true }));
        // The keyless certificate can't be picked for the web server; the error is keyed by
        // WebServerCertificate.
        var refused = await client.PostAsJsonAsync("api/v1/SslConfig/SetConfig", new { UseWebServerCertificate = true, WebServerCertificate = withoutKey });
        (await client.PostAsJsonAsync("api/v1/SslConfig/SetConfig", new { UseRootPrintCertificate = true, RootPrintCertificate = withKeyThumbprint, WebServerCertificate = withoutKey })).EnsureSuccessStatusCode();
        // The keyless thumbprint was sent again but without UseWebServerCertificate, so that save
        // was accepted and the web server certificate stays off.
        var config = await Json(await client.GetAsync("api/v1/SslConfig/GetConfig"));

        Assert.Equal(new[] { withKeyThumbprint }, withKey.Select(c => (string)c["Thumbprint"]));
        Assert.Equal("InvalidCertificateSelection", (string)(await Json(refused))["WebServerCertificate"][0]);
        Assert.Equal(withKeyThumbprint, (string)config["RootPrintCertificate"]);
        Assert.False((bool)config["UseWebServerCertificate"]);
    }

    [Fact]
    public async Task ProxyIsAppliedToTheDeviceEnvironmentThenRebooted()
    {
        // The file starts with LANG and an old http_proxy line.
        var environment = Temp("environment");
        Directory.CreateDirectory(Path.GetDirectoryName(environment));
        File.WriteAllText(environment, "LANG=C\nhttp_proxy=\"http://old:1\"\n");
        using var factory = new ServiceFactory(new() { ["EnvironmentFilePath"] = environment });
        var client = await factory.SignedInClient();
        var reboots = Reboots(factory);

        // No scheme and a space instead of a colon make the URL invalid; the error is keyed by
        // Url.
        var invalid = await client.PostAsJsonAsync("api/v1/Proxy/Proxy", new { Url = "proxy.example 3128" });
        await Finish(factory, await client.PostAsJsonAsync("api/v1/Proxy/Proxy", new { Url = "http://proxy.example:3128" }));

        Assert.Equal("ERROR_PROXY_URL_INVALID", (string)(await Json(invalid))["Url"][0]);
        // http_proxy is replaced in place, https_proxy is appended with the same value, and LANG
        // is kept.
        Assert.Equal("LANG=C\nhttp_proxy=\"http://proxy.example:3128\"\nhttps_proxy=\"http://proxy.example:3128\"\n", File.ReadAllText(environment));
        Assert.Equal("http://proxy.example:3128", factory.Services.GetRequiredService<IHost>().GetEnvironmentHttpProxy());
        Assert.Equal("http://proxy.example:3128", (string)(await Json(await client.GetAsync("api/v1/Proxy/Proxy")))["Url"]);
        // Applying the proxy reboots the device once.
        Assert.Equal(reboots + 1, Reboots(factory));
    }

    [Fact]
    public async Task RebootMarksRestartingAndRebootsTheDevice()
    {
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();
        var reboots = Reboots(factory);

        await Finish(factory, await client.PostAsync("api/v1/System/Reboot", null));

        Assert.Equal(reboots + 1, Reboots(factory));
        // After the reboot task the version config reports the device as restarting.
        Assert.True((bool)(await Json(await client.GetAsync("api/v1/Version/GetConfig")))["IsRestarting"]);
    }

    [Fact]
    public async Task SystemConfigIsReadWithoutSignInAndFactoryResetRestoresItsDefaults()
    {
        using var factory = new ServiceFactory();
        var client = await factory.SignedInClient();
        // A new client without sign-in reads the language on each call.
        Func<Task<string>> language = async () => (string)(await Json(await factory.CreateClient().GetAsync("api/v1/System/GetConfig")))["Language"];
        (await client.PostAsJsonAsync("api/v1/System/SetConfig", new { Language = "de" })).EnsureSuccessStatusCode();
        Assert.Equal("de", await language());
        var reboots = Reboots(factory);

        await Finish(factory, await client.PostAsync("api/v1/System/FactoryReset", null));

        Assert.Equal(reboots + 1, Reboots(factory));
        // Apart from the service log, only maintenance.json remains in the data folder.
        Assert.Equal(new[] { "maintenance.json" }, Directory.GetFileSystemEntries(factory.DataPath).Select(Path.GetFileName).Where(name => name != "service.log"));
        Assert.Equal("en", await language());
    }
}
