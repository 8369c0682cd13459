using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Transport.Models.Authentication;
using DalroTo.BriteLio.Transport.Models.Errors;

namespace DalroTo.BriteLio.Service.Extensions
{
    /// <summary>
    /// Extension method for setting the session cookie
    /// </summary>
    public static class CookieExtension
    {
        /// <summary>
        /// Extension method for setting the session cookie
        /// </summary>
        /// <param name="response"></param>
        /// <param name="request"></param>
        /// <param name="cookieValue"></param>
        /// <param name="maxAge"></param>
        /// <param name="logHandler"></param>
        public static HttpResponseMessage AddSessionCookie(
            this HttpResponseMessage response, 
            HttpRequestMessage request,
            string cookieValue, 
            int maxAge, 
            ILogHandler logHandler)
        {
            // A null response or a blank cookie value returns null and sets no cookie, so callers
            // must handle a null result.
            if (response == null ||
                string.IsNullOrWhiteSpace(cookieValue))
            {
                return null;
            }

            response.Headers.AddCookies(new []{request.CreateSessionCookie(cookieValue, maxAge, logHandler)});
            return response;
        }
        public static HttpResponseMessage RemoveCookie(
            this HttpResponseMessage responseMessage,
            HttpRequestMessage request,
            TokenConfig tokenConfig,
            ILogHandler logHandler)
        {
            if (responseMessage == null)
            {
                return null;
            }
            // This reuses the session cookie's name, domain and path with a max-age of 0 so the
            // browser drops the matching cookie. The token must not be blank, or
            // CreateSessionCookie throws.
            responseMessage.Headers.AddCookies(new []{request.CreateSessionCookie(tokenConfig.Token, 0, logHandler)});
            return responseMessage;
        }

        private enum Log
        {
            Debug
        }
        /// <summary>
        /// Setting and removing the cookie both use this name, so changing it orphans cookies
        /// already issued.
        /// </summary>
        public static readonly string HubSessionCookieName = "tpbx-auth";
        private const string xEzpHubGwHeader = "X-Ezp-Hubgw";
        private const string xOriginHostHeader = "X-Original-Host";
        private static CookieHeaderValue CreateSessionCookie(this HttpRequestMessage request, string token, int maxAgeInHours, ILogHandler logHandler)
        {
            // Whitespace-only tokens also throw ArgumentNullException, not just null.
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new ArgumentNullException("token");
            }
            // maxAgeInHours is converted to a MaxAge; for example, 8 gives 8 hours, sent as 28800
            // seconds. HttpOnly keeps the token out of reach of page scripts.
            var sessionCookie = new CookieHeaderValue(HubSessionCookieName, token)
            {
                MaxAge = TimeSpan.FromHours(maxAgeInHours),
                HttpOnly = true,
                Domain = ExtractOrigin(request, logHandler),
                Path = ExtractEzHubGwPath(request, logHandler)
            };
            // Only the cookie's attributes are logged, never the token value.
            logHandler.Write(Log.Debug, JsonConvert.SerializeObject(new { sessionCookie.MaxAge, sessionCookie.HttpOnly, sessionCookie.Domain, sessionCookie.Path }));
            return sessionCookie;
        }
        private static string ExtractOrigin(HttpRequestMessage Request, ILogHandler logHandler)
        {
            // The domain comes from the first X-Original-Host value when a proxy supplies one. It
            // falls back to the request URI host when the header is absent or has no value.
            var hostname = Request.Headers.TryGetValues(xOriginHostHeader, out var hostValues) ? hostValues?.FirstOrDefault() ?? Request.RequestUri.Host : Request.RequestUri.Host;

            logHandler?.Write(Log.Debug, $"{nameof(ExtractOrigin)} - {xOriginHostHeader}: {hostname}");

            return hostname;
        }
        /// <summary>
        /// Returns X-Ezp-HubGw header
        /// 
        /// The header should be available in the http request messages contained in
        /// the header of the ezout poller request (_type=poll).
        /// Unfortunately the header will be missing the ezout gateway responses from the hub,
        /// so we use a fallback of "/" in that case.
        /// </summary>
        /// <param name="Request"></param>
        private static string ExtractEzHubGwPath(HttpRequestMessage Request, ILogHandler logHandler)
        {
            // The path defaults to "/" when X-Ezp-Hubgw is absent; otherwise the first header
            // value is used.
            var path = "/";
            if(Request.Headers.TryGetValues(xEzpHubGwHeader, out var pathValues))
            {
                path = pathValues.FirstOrDefault();
            }
            logHandler?.Write(Log.Debug, $"{nameof(ExtractEzHubGwPath)} - {xEzpHubGwHeader}: {path}");
            return path;
        }
    }
}
