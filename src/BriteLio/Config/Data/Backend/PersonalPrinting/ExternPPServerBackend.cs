using BriteLio.Common.Logging;
using BriteLio.Transport.Models.PersonalPrinting;
using BriteLio.Transport.Models.PersonalPrinting.RequestModel;
using Newtonsoft.Json;

namespace BriteLio.Config.Data.Backend.PersonalPrinting;

/// <summary>
/// Calls GET {server}/api/version on every server at once; the answer is JSON with "version"
/// and "activated". A server that does not answer in time, answers with an error status or with
/// something else gives no version and is not activated.
/// </summary>
public class ExternPPServerBackend : IExternPPServerBackend
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
    private readonly ILogHandler _log;

    public ExternPPServerBackend(ILogService logService)
    {
        _log = logService.GetHandler(this);
    }

    public PPVersionResponse RequestServersVersion(PPRequestModel servers)
    {
        var urls = servers?.PersonalPrinting?.Servers ?? new string[0];
        using var client = new HttpClient { Timeout = Timeout };
        var answers = Task.WhenAll(urls.Select(url => RequestVersion(client, url))).GetAwaiter().GetResult();
        return new PPVersionResponse { Servers = answers };
    }

    private async Task<PPServerVersion> RequestVersion(HttpClient client, string url)
    {
        try
        {
            var body = await client.GetStringAsync(url.TrimEnd('/') + "/api/version");
            var answer = JsonConvert.DeserializeObject<PPServerVersion>(body) ?? new PPServerVersion();
            answer.Url = url;
            return answer;
        }
        catch (Exception e)
        {
            _log.Warning($"personal printing server {url} did not answer: {e.Message}");
            return new PPServerVersion { Url = url };
        }
    }
}
