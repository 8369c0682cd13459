/*
 * Makes the ezeep HTTP calls: pairing, status and deletion go to ConnServer, and token requests go
 * to AuthServer. Each call builds its address with Url and sends it through one shared client. The
 * answer then passes to Read, which throws a CommandException on a non-success status and
 * otherwise parses the JSON body. Values from answers are written into the passed config object.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using BriteLio.Transport.Models.Ezeep;
using Newtonsoft.Json.Linq;

namespace BriteLio.Config.Data.Backend.ezeep;

public class EzeepNetworkBackend : INetworkEzeepBackend
{
    /// <summary>
    /// Static, so every instance and call share one client and its connections; the 30 seconds
    /// bound each request.
    /// </summary>
    private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

    public async Task RequestPairing(EzeepConfig config)
    {
        var response = await Client.PostAsJsonAsync(Url(config.ConnServer, "connectors"), new { tpuid = config.Tpuid });
        var answer = await Read(response);
        // Value<string> gives null for a key the answer lacks, so missing fields become null.
        config.ConnectorId = answer.Value<string>("connector_id");
        config.PairingCode = answer.Value<string>("pairing_code");
    }

    public async Task<bool> RequestToken(EzeepConfig config)
    {
        var response = await Client.PostAsync(Url(config.AuthServer, "oauth/token"), new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "pairing_code",
            ["connector_id"] = config.ConnectorId ?? "",
            ["pairing_code"] = config.PairingCode ?? "",
        }));
        // An unconfirmed pairing comes back as 400 with authorization_pending in the body, and
        // that returns false instead of throwing. Any other failure throws EZEEP_PAIRING_FAILED.
        if (response.StatusCode == HttpStatusCode.BadRequest && (await response.Content.ReadAsStringAsync()).Contains("authorization_pending"))
            return false;
        var answer = await Read(response, "EZEEP_PAIRING_FAILED");
        config.AccessToken = answer.Value<string>("access_token");
        config.RefreshToken = answer.Value<string>("refresh_token");
        config.OrganizationId = answer.Value<string>("organization_id");
        return true;
    }

    public async Task RenewToken(EzeepConfig config)
    {
        var response = await Client.PostAsync(Url(config.AuthServer, "oauth/token"), new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "refresh_token",
            ["refresh_token"] = config.RefreshToken ?? "",
        }));
        var answer = await Read(response);
        config.AccessToken = answer.Value<string>("access_token");
        // The refresh token is replaced by the one in the answer, or by null if the answer has
        // none.
        config.RefreshToken = answer.Value<string>("refresh_token");
    }

    public async Task SetOnline(EzeepConfig config, bool online)
    {
        var request = Authorized(HttpMethod.Put, Url(config.ConnServer, $"connectors/{Uri.EscapeDataString(config.ConnectorId ?? "")}/status"), config);
        request.Content = JsonContent.Create(new { online });
        await Read(await Client.SendAsync(request));
    }

    public async Task DeleteConnector(EzeepConfig config)
    {
        var request = Authorized(HttpMethod.Delete, Url(config.ConnServer, $"connectors/{Uri.EscapeDataString(config.ConnectorId ?? "")}"), config);
        await Read(await Client.SendAsync(request));
    }

    private static HttpRequestMessage Authorized(HttpMethod method, string url, EzeepConfig config)
    {
        var request = new HttpRequestMessage(method, url);
        // Only SetOnline and DeleteConnector carry the bearer token; the token requests send form
        // fields instead.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", config.AccessToken);
        return request;
    }

    private static string Url(string server, string path)
    {
        if (string.IsNullOrWhiteSpace(server))
            throw new CommandException("EZEEP_SERVER_MISSING");
        // Trailing slashes are trimmed, so a server value ending in '/' still gets exactly one
        // slash before the path.
        return server.TrimEnd('/') + "/" + path;
    }

    /// <summary>The answer's JSON body (empty for none); a failed answer throws with the given key.</summary>
    private static async Task<JObject> Read(HttpResponseMessage response, string errorKey = "EZEEP_REQUEST_FAILED")
    {
        if (!response.IsSuccessStatusCode)
            throw new CommandException(errorKey);
        var body = await response.Content.ReadAsStringAsync();
        // A success with no body yields an empty object, so the key reads in the callers give null
        // rather than failing to parse.
        return string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
    }
}
