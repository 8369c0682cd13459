using BriteLio.Mup.Lib.Model;

namespace BriteLio.Config.Data.Backend.Mup;

/// <summary>
/// The universal-print sign-in service (device-code sign-in).
/// </summary>
public interface IMupTokenBackend
{
    Task<LinkAndCodeResponse> RequestDeviceCode(CancellationToken ct);
    /// <summary>The access token once the user has signed in, null while the sign-in is pending.</summary>
    Task<string> RequestToken(string deviceCode, CancellationToken ct);
}
