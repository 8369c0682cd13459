using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Text.RegularExpressions;

namespace BriteLio.Common.Attribute.Validation;

/// <summary>
/// An IP address or a DNS host name (labels of letters, digits and '-', at most 253 characters).
/// Empty is allowed: a USB printer has no host.
/// </summary>
public class HostNameAttribute : ValidationAttribute
{
    private static readonly Regex Label = new Regex("^[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?$");

    public HostNameAttribute() : base("ERROR_HOST_NAME")
    {
    }

    public override bool IsValid(object value)
    {
        if (value == null || value is string { Length: 0 })
            return true;
        if (value is not string host)
            return false;
        if (IPAddress.TryParse(host, out _))
            return true;
        return host.Length <= 253 && host.TrimEnd('.').Split('.').All(Label.IsMatch);
    }
}
