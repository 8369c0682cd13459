/*
 * Authenticates API requests by comparing a caller token with the single token read from
 * ITokenDataManager. Requests whose path lacks "/api/" fail at once, and with AllowLocalhost set,
 * loopback callers pass without a token. Otherwise the bearer header, then the "token" query
 * parameter, then the tpbx-auth cookie are tried in that order. The first exact match becomes a
 * ticket built by CreateTicket around a TpbxToken identity.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;

namespace BriteLio.Service.Authentication;

/// <summary>
/// Authentication handler validating the api token.
/// An instance of this class is used on each request.
/// </summary>
public class HubTokenHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    /// <summary>
    /// Names the scheme on issued tickets and is also the cookie key read by
    /// ValidateTokenFromSessionCookie.
    /// </summary>
    public const string AuthScheme = "tpbx-auth";
    private readonly ISettings _settings;
    private readonly ILogHandler _logHandler;
    private readonly ITokenDataManager _tokenDataManager;

    /// <summary>
    /// Initializes a new instance of the HubTokenHandler class.
    /// </summary>
    public HubTokenHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger,
        UrlEncoder encoder, ISystemClock clock, ITokenDataManager tokenManager, ISettings settings, ILogService logService)
        : base(options, logger, encoder, clock)
    {
        _tokenDataManager = tokenManager ?? throw new ArgumentException("tokenManager");
        _settings = settings ?? throw new ArgumentException("settings");
        _logHandler = logService.GetHandler(this);
    }

    /// <inheritdoc />
    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // The method completes synchronously; this await only satisfies the async signature.
        await Task.CompletedTask;

        // This is a substring test, so any path containing /api/, such as /x/api/y, goes on to the
        // token checks.
        if (!Context.Request.Path.ToString().Contains("/api/"))
            return AuthenticateResult.Fail(new Exception("No Api Call."));

        // allow anonymous when in localhost mode
        if (_settings.AllowLocalhost)
            if (IsLocalConnection(Context))
                return AuthenticateResult.Success(CreateTicket("localhost"));

        // check token and return when token is missing at storage
        var savedToken = _tokenDataManager.GetData()?.Token;
        // Reached only after the localhost bypass, a missing or blank stored token fails the
        // request, since no caller token could match it.
        if (string.IsNullOrWhiteSpace(savedToken))
            return AuthenticateResult.Fail(new Exception("No token found."));

        // extract requestToken from request
        var requestToken = ValidateTokenFromHeader(Context.Request.Headers, savedToken) ??
                           ValidateTokenFromUrl(Context.Request.QueryString.Value, savedToken) ??
                           ValidateTokenFromSessionCookie(Context, savedToken);

        // Each validator returns null unless its token equals the saved one, so the ?? chain falls
        // through header, query and cookie, and the first valid source wins.
        if (!string.IsNullOrWhiteSpace(requestToken))
            return AuthenticateResult.Success(CreateTicket(requestToken));

        _logHandler.Error(new { Message = "Invalid token.", Context.Request.Path });
        return AuthenticateResult.Fail(new Exception("Invalid token."));
    }

    private string ValidateTokenFromSessionCookie(HttpContext context, string savedToken)
    {
        var cookies = context?.Request?.Cookies;
        if (cookies == null || cookies.Count == 0)
            return null;

        // If no cookie has this key, LastOrDefault yields a default pair whose null Value fails
        // IsTokenValid.
        var cookie = cookies.LastOrDefault(c => c.Key.Equals(AuthScheme));
        if (!IsTokenValid(cookie.Value, savedToken))
            return null;

        return cookie.Value;
    }

    protected string ValidateTokenFromUrl(string requestQueryString, string savedToken)
    {
        if (string.IsNullOrWhiteSpace(requestQueryString))
            return null;

        // A query such as ?token=abc gives "abc"; an absent key gives null, which IsTokenValid
        // rejects.
        var requestToken = HttpUtility.ParseQueryString(requestQueryString)["token"];
        if (!IsTokenValid(requestToken, savedToken))
            return null;

        return requestToken;
    }

    protected string ValidateTokenFromHeader(IHeaderDictionary headers, string savedToken)
    {
        // Any exception while reading the header counts as no token rather than failing the whole
        // request.
        try
        {
            var requestToken = ExtractTokenFromHeader(headers);
            return IsTokenValid(requestToken, savedToken) ? requestToken : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Checks if connection is a local one (with prefix "127...") or a remote one(prefix: v.v.).
    /// </summary>
    protected bool IsLocalConnection(HttpContext context)
    {
        var ip = context?.Connection?.RemoteIpAddress;
        _logHandler.Debug("IsLocalConnection - " + ip);
        if (ip == null)
            return false;

        if (ip.IsIPv4MappedToIPv6)
            ip = ip.MapToIPv4();

        var isLocalConnection = IPAddress.IsLoopback(ip);
        _logHandler.Debug($"IsLocalConnection - {isLocalConnection}");
        return isLocalConnection;
    }

    /// <summary>
    /// Helper method for creating an authentication ticket.
    /// </summary>
    protected AuthenticationTicket CreateTicket(string requestToken)
    {
        var principal = new ClaimsPrincipal(new TpbxToken(requestToken));

        // Both timestamps come from one clock reading, so the ticket's lifetime is exactly two
        // hours.
        var now = DateTime.UtcNow;
        var properties = new AuthenticationProperties
        {
            // expire in 2 hours
            ExpiresUtc = now.AddHours(2),
            AllowRefresh = true,
            IssuedUtc = now
        };

        return new AuthenticationTicket(principal, properties, AuthScheme);
    }

    /// <summary>
    /// Checks whether the request token matches the saved token.
    /// </summary>
    protected bool IsTokenValid(string requestToken, string savedToken)
    {
        // string.Equals here is ordinal and case-sensitive, and blank values on either side never
        // match, even when both are blank.
        return !string.IsNullOrWhiteSpace(requestToken) && !string.IsNullOrWhiteSpace(savedToken) &&
               savedToken.Equals(requestToken);
    }

    /// <summary>
    /// Returns the token part of the header.
    /// </summary>
    public string ExtractTokenFromHeader(IHeaderDictionary headers)
    {
        var authHeader = ExtractHeaderValue(headers, "Authorization");
        if (string.IsNullOrWhiteSpace(authHeader))
        {
            _logHandler.Debug("No 'Authorization' header.");
            return string.Empty;
        }

        // Splits on single spaces after trimming, so "Bearer abc" yields abc. Input such as
        // "bearer abc", "Bearer  abc" with two spaces, or a token containing a space is rejected.
        var authHeaderParts = authHeader.TrimStart().TrimEnd().Split(" ");
        if (authHeaderParts.Count() != 2 || !authHeaderParts[0].Equals("Bearer") ||
            string.IsNullOrWhiteSpace(authHeaderParts[1]))
        {
            _logHandler.Debug("Authorization header is invalid.");
            return string.Empty;
        }

        return authHeaderParts[1];
    }

    protected string ExtractHeaderValue(IHeaderDictionary headers, string key)
    {
        // The key match is case-sensitive on the names as enumerated. An absent header converts to
        // null, and several values are joined with commas, which then fail the two-part split.
        return (string)headers
            .FirstOrDefault(header => header.Key.Equals(key))
            .Value;
    }
}
