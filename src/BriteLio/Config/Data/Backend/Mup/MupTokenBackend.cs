/*
 * Runs the OAuth 2.0 device authorization flow against MupSignInUrl. RequestDeviceCode obtains a
 * device code for the print scope, and the caller then polls RequestToken with that code until an
 * access token is returned. Both methods share one static client with a 30 second timeout.
 */
using System.Net;
using BriteLio.Config.Hosting;
using BriteLio.Mup.Lib.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BriteLio.Config.Data.Backend.Mup;

public class MupTokenBackend : IMupTokenBackend
{
    /// <summary>
    /// The .default scope requests the print API's configured permissions, and offline_access also
    /// asks for a refresh token.
    /// </summary>
    private const string Scope = "https://print.print.microsoft.com/.default offline_access";
    private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    private readonly ISettings _settings;

    public MupTokenBackend(ISettings settings)
    {
        _settings = settings;
    }

    public async Task<LinkAndCodeResponse> RequestDeviceCode(CancellationToken ct)
    {
        var response = await Client.PostAsync(_settings.MupSignInUrl.TrimEnd('/') + "/devicecode",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["scope"] = Scope }), ct);
        if (!response.IsSuccessStatusCode)
            throw new CommandException("MUP_SIGN_IN_FAILED");
        return JsonConvert.DeserializeObject<LinkAndCodeResponse>(await response.Content.ReadAsStringAsync(ct));
    }

    public async Task<string> RequestToken(string deviceCode, CancellationToken ct)
    {
        var response = await Client.PostAsync(_settings.MupSignInUrl.TrimEnd('/') + "/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "urn:ietf:params:oauth:grant-type:device_code",
            ["device_code"] = deviceCode,
        }), ct);
        var body = await response.Content.ReadAsStringAsync(ct);
        // In the device flow, a 400 reply with authorization_pending means the user has not signed
        // in yet. It returns null so the caller keeps polling, and any other failure throws.
        if (response.StatusCode == HttpStatusCode.BadRequest && body.Contains("authorization_pending"))
            return null;
        if (!response.IsSuccessStatusCode)
            throw new CommandException("MUP_SIGN_IN_FAILED");
        return JObject.Parse(body).Value<string>("access_token");
    }
}
