using BriteLio.Mup.Lib.Model;

namespace BriteLio.Config.Data.Manager.Interfaces;

/// <summary>
/// Universal print: sign-in by link and code, publishing printers and their IPP proxies.
/// </summary>
public interface IMupManager
{
    Task<LinkAndCodeResponse> GetLinkAndCode(CancellationToken ct);
    /// <summary>Polls until the user has signed in with the code; the result holds the token.</summary>
    Task<MupTokenResult> PollToken(LinkAndCodeResponse linkAndCode, CancellationToken ct);
    /// <summary>Registers every configured printer and sets up the device's IPP proxy for it.</summary>
    Task PublishPrinters(string userToken, CancellationToken ct);
    /// <summary>Starts the IPP proxies of the printers already published.</summary>
    void StartIppProxies();
}
