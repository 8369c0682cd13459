using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace BriteLio.Mup.Lib.Model;

/// <summary>
/// The sign-in service's device-code answer: the link and user code to show, and the device code
/// the token poll sends back.
/// </summary>
public class LinkAndCodeResponse
{
    [Required]
    [JsonProperty("device_code")]
    public string DeviceCode { get; set; }

    [JsonProperty("user_code")]
    public string UserCode { get; set; }

    [JsonProperty("verification_uri")]
    public string VerificationUri { get; set; }

    /// <summary>Seconds the device code stays valid.</summary>
    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }

    /// <summary>Seconds to wait between token polls.</summary>
    [JsonProperty("interval")]
    public int Interval { get; set; }
}
