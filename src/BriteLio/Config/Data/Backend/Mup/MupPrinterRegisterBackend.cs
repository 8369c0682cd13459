/*
 * Registers a printer at the universal-print service by POSTing its display name with the user's
 * bearer token, then returns printerUri from the JSON reply.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using BriteLio.Config.Hosting;
using Newtonsoft.Json.Linq;

namespace BriteLio.Config.Data.Backend.Mup;

public class MupPrinterRegisterBackend : IMupPrinterRegisterBackend
{
    /// <summary>
    /// One static client with a 30 second timeout is shared by every instance.
    /// </summary>
    private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    private readonly ISettings _settings;

    public MupPrinterRegisterBackend(ISettings settings)
    {
        _settings = settings;
    }

    public async Task<string> Register(string userToken, string printerName, CancellationToken ct)
    {
        // TrimEnd('/') avoids a double slash when MupServiceUrl ends with one.
        var request = new HttpRequestMessage(HttpMethod.Post, _settings.MupServiceUrl.TrimEnd('/') + "/printers")
        {
            Content = JsonContent.Create(new { displayName = printerName }),
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", userToken);
        var response = await Client.SendAsync(request, ct);
        // Any non-success status throws before the body is read.
        if (!response.IsSuccessStatusCode)
            throw new CommandException("MUP_PRINTER_REGISTRATION_FAILED");
        return JObject.Parse(await response.Content.ReadAsStringAsync(ct)).Value<string>("printerUri");
    }
}
