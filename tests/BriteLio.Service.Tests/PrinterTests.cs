/*
 * Tests printer configuration, discovery and automatic adding, USB printers and their port
 * migration, the print system's lists and driver search. Device builds a service on a fresh tools
 * folder holding the avahi-browse script, the service records it will report and optional USB
 * ports with IEEE 1284 ids, so each test controls what the device sees. Requests go through Get,
 * Post and Send, which serialize with Newtonsoft so JToken bodies read back from the service can
 * be posted again unchanged. CupsAnswersFromItsOwnLists instead drives the machine's print system
 * through Shell and removes its printer afterward.
 */
using System.Net;
using System.Net.Http.Json;
using BriteLio.Common.Hosting;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BriteLio.Service.Tests;

public class PrinterTests
{
    /// <summary>
    /// Records in avahi-browse's parsable form: resolved marker, interface, protocol, escaped name,
    /// service type, domain, host, address, port and TXT entries. The three differ in service type
    /// and port (631, 515, 9100); only this one carries usb_MFG and usb_MDL entries.
    /// </summary>
    private const string Hp = @"=;eth0;IPv4;HP\032LaserJet;_ipp._tcp;local;hp.local;192.0.2.21;631;""ty=HP LaserJet"" ""usb_MFG=Generic"" ""usb_MDL=PostScript Printer""";
    private const string Brother = @"=;eth0;IPv4;Brother\032HL;_printer._tcp;local;brother.local;192.0.2.3;515;""ty=Brother HL""";
    private const string Canon = @"=;eth0;IPv4;Canon\032LBP;_pdl-datastream._tcp;local;canon.local;192.0.2.100;9100;""ty=Canon LBP""";

    /// <summary>
    /// GetStringAsync throws on any non-success status, so a failed read fails the test here.
    /// </summary>
    private static async Task<JToken> Get(HttpClient client, string url) => JToken.Parse(await client.GetStringAsync("api/v1/" + url));
    private static async Task Post(HttpClient client, string url, object body) => (await Send(client, url, body)).EnsureSuccessStatusCode();
    /// <summary>
    /// Newtonsoft writes JToken and JArray bodies as the JSON they hold, which System.Text.Json
    /// would not.
    /// </summary>
    private static Task<HttpResponseMessage> Send(HttpClient client, string url, object body) => client.PostAsync("api/v1/" + url,
        new StringContent(JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json"));

    /// <summary>
    /// A network printer reached over IPP at the given host.
    /// </summary>
    private static object NetPrinter(string name, string host) => new { PrnName = name, Address = new { Backend = "Ipp", Computer = host } };

    /// <summary>A service whose device announces the given services and has the given USB printers.</summary>
    private static ServiceFactory Device(string[] services = null, params (string Port, string Id)[] usb)
    {
        var tools = Path.Combine(Path.GetTempPath(), "britelio-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(tools, "state", "avahi"));
        File.Copy(Path.Combine(RepositoryRoot(), "stubs", "device", "avahi-browse"), Path.Combine(tools, "avahi-browse"));
        // An empty file when no services are given, so discovery finds nothing.
        File.WriteAllLines(Path.Combine(tools, "state", "avahi", "services"), services ?? new string[0]);
        foreach (var (port, id) in usb)
        {
            Directory.CreateDirectory(Path.Combine(tools, "usb", port, "device"));
            // One folder per port, each holding the id the service reads as that printer's device
            // id.
            File.WriteAllText(Path.Combine(tools, "usb", port, "device", "ieee1284_id"), id);
        }
        // Theme boc is set for all printer tests; AutoAddIntervalSeconds 1 keeps the auto-add test
        // short.
        return new ServiceFactory(new Dictionary<string, string>
        {
            ["DeviceToolsPath"] = tools, ["UsbPrinterPath"] = Path.Combine(tools, "usb"), ["Theme"] = "boc", ["AutoAddIntervalSeconds"] = "1",
        });
    }

    [Fact]
    public async Task AddedPrintersGetFreeIndexesAndTheNewFlagAndCanBeSet()
    {
        using var factory = Device();
        var client = await factory.SignedInClient();

        await Post(client, "Printer/AddPrinters", new[] { NetPrinter("A", "192.0.2.50"), NetPrinter("B", "printer-b.local") });
        // A, B and C get indexes 1, 2 and 3 in order of adding, each with New true.
        await Post(client, "Printer/AddPrinter", NetPrinter("C", "192.0.2.52"));
        // The printer read back is wrapped in a JArray because ResetNew takes a list.
        await Post(client, "Printer/ResetNew", new JArray(await Get(client, "Printer/GetIndexedPrinter?prnUIdx=2")));
        // Renames printer 3 to C3 and sets its SNMP port; New true is sent back unchanged.
        await Post(client, "Printer/SetPrinterSnmp", new { Printer = new { PrnUIdx = 3, PrnName = "C3", New = true }, SnmpConfig = new { Port = 1161 } });

        var printers = (await Get(client, "Printer/GetConfig"))["Printers"];
        Assert.Equal(new[] { 1, 2, 3 }, printers.Select(p => (int)p["PrnUIdx"]));
        Assert.Equal(new[] { true, false, true }, printers.Select(p => (bool)p["New"]));
        // Printers 1 and 3 are still new, and both controllers report that count as plain text.
        Assert.Equal("2", await client.GetStringAsync("api/v1/Printer/GetNewCount"));
        Assert.Equal("2", await client.GetStringAsync("api/v1/PrinterSlim/GetNewCount"));
        Assert.Equal("B", (string)(await Get(client, "Printer/GetIndexedPrinter?prnUIdx=2"))["PrnName"]);
        Assert.Equal(1161, (int)(await Get(client, "Printer/GetNamedPrinter?prnName=C3"))["SnmpConfig"]["Port"]);
    }

    [Fact]
    public async Task InvalidPrintersAnswer400AndNothingIsStored()
    {
        using var factory = Device();
        var client = await factory.SignedInClient();
        await Post(client, "Printer/AddPrinter", NetPrinter("Good", "192.0.2.50"));

        // One valid printer and one whose name has a space: the whole batch is refused, so Fine is
        // not stored either.
        var badName = await Send(client, "Printer/AddPrinters", new[] { NetPrinter("Fine", "192.0.2.51"), NetPrinter("bad name", "192.0.2.52") });
        // The underscore and space make the host name invalid.
        var badHost = await Send(client, "Printer/SetPrinter", new { PrnUIdx = 1, PrnName = "Good", Address = new { Computer = "no_such host" } });
        // A driver string of 1001 characters is over the limit.
        var tooLong = await Send(client, "Printer/SetConfig", new { Printers = new[] { new { PrnUIdx = 1, PrnName = "Good", Driver = new string('x', 1001) } } });

        Assert.Contains("ERROR_PRINTER_NAME", await badName.Content.ReadAsStringAsync());
        Assert.Contains("ERROR_HOST_NAME", await badHost.Content.ReadAsStringAsync());
        Assert.Contains("ERROR_DEFAULT_STRING_MAX_LENGTH", await tooLong.Content.ReadAsStringAsync());
        // Only Good remains, with its original address, so none of the three refused requests
        // stored anything.
        Assert.Equal("192.0.2.50", (string)Assert.Single((await Get(client, "Printer/GetConfig"))["Printers"])["Address"]["Computer"]);
    }

    [Fact]
    public async Task DiscoveredPrinterIsAddedWithItsPnpIdAndDriverAndShownAgain()
    {
        using var factory = Device(new[] { Hp, Brother });
        var client = await factory.SignedInClient();
        // forceBroadCast runs discovery over the records; the IPP entry is picked by its address.
        var hp = (await Get(client, "FindPrinter/GET?forceBroadCast=true"))["Printers"].Single(p => (string)p["IP"] == "192.0.2.21");
        hp["Hide"] = true;
        // Posting the entry back with Hide set counts it as hidden.
        await Post(client, "FindPrinter/UpdateSingle", hp);
        Assert.Equal(1, (int)(await Get(client, "FindPrinter/GET"))["HiddenCount"]);

        await Post(client, "Printer/AddPrinterList", new JArray(hp));

        var printer = Assert.Single((await Get(client, "Printer/GetConfig"))["Printers"]);
        // The space in the announced name becomes an underscore in the printer name.
        Assert.Equal("HP_LaserJet", (string)printer["PrnName"]);
        // PnpId is built from the record's usb_MFG and usb_MDL TXT entries.
        Assert.Equal("MFG:Generic;MDL:PostScript Printer;", (string)printer["PnpId"]);
        // A driver is matched from that id among the installed ones.
        Assert.Equal("drv:///sample.drv/generic.ppd", (string)printer["Driver"]);
        // Two again: adding the hidden printer shows it in the discovery list once more.
        Assert.Equal(2, (await Get(client, "FindPrinter/GET"))["Printers"].Count());
    }

    [Fact]
    public async Task DiscoveredPrinterWithoutIpIsRefusedAndDiscoveryGoesOn()
    {
        using var factory = Device(new[] { Hp });
        var client = await factory.SignedInClient();
        await Get(client, "FindPrinter/GET?forceBroadCast=true");

        // A discovery entry without an IP address is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Send(client, "FindPrinter/UpdateSingle", new { Name = "NoIp", Hide = true })).StatusCode);
        // The refusal leaves discovery working: Update still adds an entry.
        await Post(client, "FindPrinter/Update", new[] { new { Name = "Other", IP = "192.0.2.99" } });
        // ShowHidden and ordering by IP keep the check independent of hide state and list order.
        Assert.Equal(new[] { "192.0.2.21", "192.0.2.99" }, (await Get(client, "FindPrinter/GET?ShowHidden=true"))["Printers"].Select(p => (string)p["IP"]).OrderBy(ip => ip));
    }

    [Fact]
    public async Task DiscoveryListIsSearchedSortedAndPaged()
    {
        using var factory = Device(new[] { Hp, Brother, Canon });
        var client = await factory.SignedInClient();
        await client.GetAsync("api/v1/FindPrinter/GET?forceBroadCast=true");

        async Task<string[]> Names(string query) => (await Get(client, "FindPrinter/GET?" + query))["Printers"].Select(p => (string)p["Name"]).ToArray();
        // The default order is by name.
        Assert.Equal(new[] { "Brother HL", "Canon LBP", "HP LaserJet" }, await Names(""));
        // IP order compares numerically: the last octets 100, 21 and 3 sort descending in that
        // order.
        Assert.Equal(new[] { "Canon LBP", "HP LaserJet", "Brother HL" }, await Names("sortBy=IP&ascend=false"));
        // index skips entries of the name order and count limits them, leaving the second name
        // only.
        Assert.Equal(new[] { "Canon LBP" }, await Names("index=1&count=1"));
        // Search also matches the host name field.
        Assert.Equal(new[] { "HP LaserJet" }, await Names("search=hp.local"));
    }

    [Fact]
    public async Task AutomaticAddingAddsAcceptedNewlyAnnouncedPrinters()
    {
        using var factory = Device(new[] { Brother });
        var client = await factory.SignedInClient();
        // With Search set, only announced printers matching it are added; the record present from
        // the start does not match.
        await Post(client, "FindPrinter/POST", new { IsActive = true, Filter = new { Count = 10 }, AutoAddServiceSettings = new { IsActive = true, Search = "LaserJet" } });
        Assert.Equal("LaserJet", (string)(await Get(client, "FindPrinter/GetSettings"))["AutoAddServiceSettings"]["Search"]);

        // The record appears only after the service is running, so it counts as newly announced.
        File.AppendAllLines(Path.Combine(factory.Services.GetRequiredService<ISettings>().DeviceToolsPath, "state", "avahi", "services"), new[] { Hp });
        JToken printers = null;
        // Polls up to 50 times at 200 ms, about ten seconds, until exactly one printer is
        // configured.
        for (var i = 0; i < 50 && printers?.Count() != 1; i++, await Task.Delay(200))
            printers = (await Get(client, "Printer/GetConfig"))["Printers"];

        Assert.Equal("192.0.2.21", (string)Assert.Single(printers)["Address"]["Computer"]);
        // Automatically added printers are marked New.
        Assert.True((bool)printers[0]["New"]);
    }

    [Fact]
    public async Task UsbPrintersAreListedWithTheirIds()
    {
        using var factory = Device(null, ("lp0", "MFG:HP;MDL:LaserJet 400;SN:X1;"));
        var client = await factory.SignedInClient();

        var printer = Assert.Single((await Get(client, "Printer/GetConnectedUsbPrinters"))["Printers"]);

        Assert.Equal("MFG:HP;MDL:LaserJet 400;SN:X1;", (string)printer["PnpId"]);
        // The URI comes from the id: MFG as host, MDL as path with its space percent-encoded, SN
        // as serial.
        Assert.Equal("usb://HP/LaserJet%20400?serial=X1", (string)printer["Address"]["Device"]);
    }

    [Fact]
    public async Task UsbPortMigrationTurnsOldPortEntriesIntoTheUriOfTheSameModel()
    {
        using var factory = Device(null, ("lp1", "MFG:HP;MDL:LaserJet 400;SN:X1;"));
        var client = await factory.SignedInClient();
        // Migrate returns how many entries it changed; with no printers configured that is 0.
        var migration = factory.Services.GetRequiredService<IUsbPortMigration>();
        Assert.Equal(0, migration.Migrate());
        object Usb(string name, string device, string id) => new { PrnName = name, PnpId = id, Address = new { Backend = "Usb", Device = device } };
        // Old names a port path and has the same MFG and MDL as the printer connected on lp1;
        // Other's model matches no connected printer.
        await Post(client, "Printer/AddPrinters", new[] { Usb("Old", "/dev/usb/lp0", "MFG:HP;MDL:LaserJet 400;"), Usb("Other", "lp2", "MFG:HP;MDL:LaserJet 500;") });

        Assert.Equal(1, migration.Migrate());

        var printers = (await Get(client, "Printer/GetConfig"))["Printers"];
        // Old now holds the URI of the connected printer of its model although its port differed;
        // Other keeps lp2.
        Assert.Equal(new[] { "usb://HP/LaserJet%20400?serial=X1", "lp2" }, printers.Select(p => (string)p["Address"]["Device"]));
    }

    [Fact]
    public async Task CupsAnswersFromItsOwnLists()
    {
        // Runs real commands on the test machine, so it needs a running print system with lpadmin
        // and the sample drivers.
        var shell = new Shell(null);
        // The printer points at a socket nothing serves and is disabled, so the job printed next
        // stays queued.
        Assert.True(shell.Run("lpadmin -p BriteLioTest -v socket://127.0.0.1:9 -m drv:///sample.drv/generic.ppd -E && cupsdisable BriteLioTest").Success);
        // lp's confirmation line carries the job id as its fourth word.
        var job = shell.Run("echo test | lp -d BriteLioTest").Output.Split(' ')[3];
        try
        {
            using var factory = Device();
            var client = await factory.SignedInClient();

            Assert.Contains("BriteLioTest", await client.GetFromJsonAsync<string[]>("api/v1/Cups/GetPrinters"));
            Assert.Contains(job, await client.GetFromJsonAsync<string[]>("api/v1/Cups/GetJobs?state=3"));
            Assert.Contains("Generic PostScript Printer", await client.GetFromJsonAsync<string[]>("api/v1/Cups/GetSupportedModels?model=postscript&manufacturer=generic"));
        }
        finally
        {
            // Runs even when an assertion fails, so a later run can add the printer again.
            shell.Run("lpadmin -x BriteLioTest");
        }
    }

    [Fact]
    public async Task DriversAreSearchedAmongTheInstalledOnes()
    {
        using var factory = Device();
        var client = await factory.SignedInClient();

        // The search text is matched against model descriptions.
        var drivers = await Get(client, "MupDriver/GetDriverList?searchText=Generic PostScript");
        // A leading * searches driver names instead; every hit must begin with the sample generic
        // driver path.
        var byDriverName = await Get(client, "MupDriver/GetDriverList?searchText=*sample.drv generic");

        Assert.Contains("drv:///sample.drv/generic.ppd", drivers.Select(d => (string)d["Driver"]));
        Assert.All(byDriverName, d => Assert.StartsWith("drv:///sample.drv/gener", (string)d["Driver"]));
        // A search of only a space finds nothing.
        Assert.Empty(await Get(client, "MupDriver/GetDriverList?searchText=%20"));
        Assert.Contains("Generic", await client.GetFromJsonAsync<string[]>("api/v1/MupDriver/GetVendor"));
    }

    private static string RepositoryRoot(DirectoryInfo directory = null)
    {
        directory ??= new DirectoryInfo(AppContext.BaseDirectory);
        // Climbs parent folders recursively until one holds stubs/device.
        return Directory.Exists(Path.Combine(directory.FullName, "stubs", "device")) ? directory.FullName : RepositoryRoot(directory.Parent);
    }
}
