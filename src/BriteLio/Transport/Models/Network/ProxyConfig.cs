using System.ComponentModel.DataAnnotations;

namespace BriteLio.Transport.Models.Network;

/// <summary>
/// The HTTP proxy the device's tools use; an empty Url means a direct connection.
/// </summary>
public class ProxyConfig : ModelBase, IValidatableObject
{
    /// <summary>e.g. "http://proxy.example:3128".</summary>
    public string Url { get; set; } = "";

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // It is written into the device's environment file, so it must be one plain token.
        if (!string.IsNullOrEmpty(Url) && !(Uri.TryCreate(Url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && !Url.Any(c => char.IsWhiteSpace(c) || char.IsControl(c) || "\"'\\$`".Contains(c))))
            yield return new ValidationResult("ERROR_PROXY_URL_INVALID", new[] { nameof(Url) });
    }
}
