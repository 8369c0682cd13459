/*
 * Tests the service's certificate endpoints over HTTP: uploads in PEM and PKCS#12 form, unlocking
 * a password-protected upload held in an "unconfirmed" folder, discarding pending uploads,
 * refusing duplicate and unreadable files, and pruning the stored set through SetConfig. Each test
 * builds its own ServiceFactory and a CertificateFolderStore on the "certificates" folder under
 * the factory's DataPath. Certificates can then be seeded straight onto disk and observed through
 * GetConfig. Keep polls the task queue because SetConfig answers with a queued task. Unconfirmed
 * reads the pending folder directly.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using BriteLio.Common.Certificates;
using Newtonsoft.Json.Linq;
using Xunit;
using static BriteLio.Service.Tests.ServiceFactory;

namespace BriteLio.Service.Tests;

public class CertificateTests
{

    /// <summary>
    /// Creates a 2048-bit RSA self-signed certificate with subject "CN=" plus the name, valid from
    /// one day back to 30 days ahead; it carries its private key, so a PKCS#12 export includes the
    /// key.
    /// </summary>
    private static X509Certificate2 NewCertificate(string name)
    {
        var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
    }

    private static Task<HttpResponseMessage> Upload(HttpClient client, byte[] file)
    {
        // The part is always named "file" with file name "upload.p12", even when the bytes are PEM
        // text as in the first test.
        var form = new MultipartFormDataContent { { new ByteArrayContent(file), "file", "upload.p12" } };
        return client.PostAsync("api/v1/Certificate/UploadUnconfirmedCertificate", form);
    }

    private static Task<HttpResponseMessage> Unlock(HttpClient client, string password) =>
        client.PostAsJsonAsync("api/v1/Certificate/UnlockUnconfirmedCertificate", new { Password = password });

    /// <summary>
    /// Asserts a 400 answer and returns the first message of the "general" array in its JSON body.
    /// </summary>
    private static async Task<string> Error(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        return (string)(await Json(response))["general"][0];
    }

    /// <summary>
    /// Returns the DescCertificates array from GetConfig; each entry has at least Thumbprint,
    /// HasPrivateKey and Subject.
    /// </summary>
    private static async Task<JArray> List(HttpClient client) =>
        (JArray)(await Json(await client.GetAsync("api/v1/Certificate/GetConfig")))["DescCertificates"];

    /// <summary>Posts the certificate list to keep and waits for the queued save.</summary>
    private static async Task<JToken> Keep(HttpClient client, params X509Certificate2[] keep)
    {
        // Only Thumbprint and HasPrivateKey are sent per certificate; stored certificates missing
        // from this list are the ones the save removes.
        var list = keep.Select(c => new { c.Thumbprint, c.HasPrivateKey });
        var queued = await Json(await client.PostAsJsonAsync("api/v1/Certificate/SetConfig", new { DescCertificates = list }));
        // Polls with no delay and returns on completion or at i == 50, so after 51 requests the
        // last result comes back even if unfinished.
        for (var i = 0; ; i++)
        {
            var result = await Json(await client.GetAsync($"api/v1/Tasks/GetResult?TaskId={queued["TaskId"]}"));
            if ((bool)result["HasCompleted"] || i == 50)
                return result;
        }
    }

    /// <summary>
    /// The store works on the same folder the service reads; callers own the factory and must
    /// dispose it.
    /// </summary>
    private static (ServiceFactory, CertificateFolderStore) Service()
    {
        var factory = new ServiceFactory();
        return (factory, new CertificateFolderStore(Path.Combine(factory.DataPath, "certificates")));
    }

    /// <summary>
    /// Returns an empty array while the folder doesn't exist, so "nothing pending" holds before any
    /// locked upload has created it.
    /// </summary>
    private static string[] Unconfirmed(ServiceFactory factory) =>
        Directory.Exists(Path.Combine(factory.DataPath, "certificates", "unconfirmed"))
            ? Directory.GetFiles(Path.Combine(factory.DataPath, "certificates", "unconfirmed")) : Array.Empty<string>();

    [Fact]
    public async Task UploadedCertificatesAreListedAndOpenFilesAreNotKept()
    {
        // A deconstruction can't be a using declaration, so the factory is bound again to be
        // disposed.
        var (factory, _) = Service();
        using var _f = factory;
        var client = await factory.SignedInClient();
        using var ca = NewCertificate("ca");
        using var clientCertificate = NewCertificate("client");

        (await Upload(client, System.Text.Encoding.ASCII.GetBytes(ca.ExportCertificatePem()))).EnsureSuccessStatusCode();
        (await Upload(client, clientCertificate.Export(X509ContentType.Pkcs12))).EnsureSuccessStatusCode();

        // The unprotected PKCS#12 and the PEM upload are both listed at once, and neither leaves a
        // pending file.
        var listed = await List(client);
        Assert.Equal(2, listed.Count);
        Assert.Contains(listed, c => (string)c["Thumbprint"] == ca.Thumbprint && !(bool)c["HasPrivateKey"] && (string)c["Subject"] == "CN=ca");
        Assert.Contains(listed, c => (string)c["Thumbprint"] == clientCertificate.Thumbprint && (bool)c["HasPrivateKey"]);
        Assert.Empty(Unconfirmed(factory));
    }

    [Fact]
    public async Task LockedUploadWaitsForItsPassword()
    {
        var (factory, _) = Service();
        using var _f = factory;
        var client = await factory.SignedInClient();
        using var certificate = NewCertificate("locked");

        (await Upload(client, certificate.Export(X509ContentType.Pkcs12, "right"))).EnsureSuccessStatusCode();
        // A password-protected upload is accepted but not listed until it's unlocked.
        Assert.Empty(await List(client));

        // A wrong password leaves the single pending file in place for another try.
        Assert.Equal("ERROR_CERT_PASSWORD_INVALID", await Error(await Unlock(client, "wrong")));
        Assert.Single(Unconfirmed(factory));

        (await Unlock(client, "right")).EnsureSuccessStatusCode();
        Assert.True((bool)(await List(client)).Single(c => (string)c["Thumbprint"] == certificate.Thumbprint)["HasPrivateKey"]);
        Assert.Empty(Unconfirmed(factory));
        // Once unlocked nothing is pending, so repeating the right password gives a different
        // error from a wrong password.
        Assert.Equal("ERROR_CERT_UNLOCK_FAILED", await Error(await Unlock(client, "right")));
    }

    [Fact]
    public async Task DiscardRemovesEveryUnconfirmedEntry()
    {
        var (factory, _) = Service();
        using var _f = factory;
        var client = await factory.SignedInClient();
        using var one = NewCertificate("one");
        using var two = NewCertificate("two");
        // These answers aren't checked; the count of 2 shows each locked upload got its own
        // pending file.
        await Upload(client, one.Export(X509ContentType.Pkcs12, "pw"));
        await Upload(client, two.Export(X509ContentType.Pkcs12, "pw"));
        Assert.Equal(2, Unconfirmed(factory).Length);

        (await client.PostAsync("api/v1/Certificate/RemoveUnconfirmedCertificate", null)).EnsureSuccessStatusCode();

        Assert.Empty(Unconfirmed(factory));
    }

    [Fact]
    public async Task DuplicateAndUnreadableUploadsAreRefused()
    {
        var (factory, store) = Service();
        using var _f = factory;
        var client = await factory.SignedInClient();
        using var certificate = NewCertificate("dup");
        // Seeded on disk, not through the API, so the upload below clashes only by thumbprint.
        store.Add(certificate);

        Assert.Equal("ERROR_CERT_INVALID_DUPLICATE_THUMBPRINT", await Error(await Upload(client, certificate.Export(X509ContentType.Pkcs12))));
        // Three bytes that are neither PEM nor PKCS#12; neither refused upload adds a listed or
        // pending entry.
        Assert.Equal("ERROR_CERT_IMPORT_FAILED", await Error(await Upload(client, new byte[] { 1, 2, 3 })));
        Assert.Single(await List(client));
        Assert.Empty(Unconfirmed(factory));
    }

    [Fact]
    public async Task CertificatesLeftOutAreRemoved()
    {
        var (factory, store) = Service();
        using var _f = factory;
        var client = await factory.SignedInClient();
        using var kept = NewCertificate("kept");
        using var removed = NewCertificate("removed");
        store.Add(kept);
        store.Add(removed);

        Assert.False((bool)(await Keep(client, kept))["HasFailed"]);

        Assert.Equal(kept.Thumbprint, (string)(await List(client)).Single()["Thumbprint"]);
    }

    [Fact]
    public async Task CertificateOfTheWebServerIsNotRemoved()
    {
        var (factory, store) = Service();
        using var _f = factory;
        var client = await factory.SignedInClient();
        using var web = NewCertificate("web");
        using var other = NewCertificate("other");
        store.Add(web);
        store.Add(other);
        (await client.PostAsJsonAsync("api/v1/SslConfig/SetConfig", new { UseWebServerCertificate = true, WebServerCertificate = web.Thumbprint })).EnsureSuccessStatusCode();

        // "web" is left out while the SSL config uses it as the web server certificate.
        var result = await Keep(client, other);

        Assert.True((bool)result["HasFailed"]);
        Assert.Equal("CERT_ERROR_IN_USE", (string)result["Errors"][0]);
        // Both still listed: the failed task removed nothing, not even the other certificate.
        Assert.Equal(2, (await List(client)).Count);
    }

    [Fact]
    public async Task RemovingEapClientCertificateSwitchesEapOff()
    {
        var (factory, store) = Service();
        using var _f = factory;
        var client = await factory.SignedInClient();
        using var root = NewCertificate("root");
        using var user = NewCertificate("user");
        // Loaded from RawData, the root copy has no private key, unlike "user".
        store.Add(X509CertificateLoader.LoadCertificate(root.RawData));
        store.Add(user);
        var eap = new { IsActive = true, SelectedType = 1, RootCertThumbprint = root.Thumbprint, ClientCertThumbprint = user.Thumbprint };
        var queued = await Json(await client.PostAsJsonAsync("api/v1/Network/SetEAP", eap));
        await client.GetAsync($"api/v1/Tasks/GetResult?TaskId={queued["TaskId"]}");

        // Keeping only the root drops "user", the EAP client certificate; unlike the web server
        // case this succeeds and turns EAP off.
        Assert.False((bool)(await Keep(client, X509CertificateLoader.LoadCertificate(root.RawData)))["HasFailed"]);

        Assert.False((bool)(await Json(await client.GetAsync("api/v1/Network/GetEap")))["IsActive"]);
        Assert.Single(await List(client));
    }
}
