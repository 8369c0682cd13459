/*
 * Decides whether a Web API request may run by finding a session token and checking it against
 * stored token data. Local requests are let through first when settings allow it. Otherwise the
 * token is taken from the session cookie, then a Bearer header, then a "token" query parameter,
 * using the first one found. OnAuthorizeUser compares it with the stored token and checks its age
 * against the session timeout. On success a principal is set on the thread and, when present, the
 * HttpContext, and the base attribute makes the final check.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using DalroTo.BriteLio.Common.Extensions;
using DalroTo.BriteLio.Config.Data.Manager;
using DalroTo.BriteLio.Config.Hosting;
using DalroTo.BriteLio.Transport.Models.Authentication;
using DalroTo.BriteLio.Service.Extensions;

namespace DalroTo.BriteLio.Service.Attribute.Filter
{
    ///<summary>
    /// Authorizes the current user for several api endpoints.
    ///</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class TpbxTokenAuthorizationFilter : AuthorizeAttribute
    {
        /// <summary>
        /// Supplies AllowLocalhost and SessionTimeoutHours, read on each request.
        /// </summary>
        private readonly ISettings _settings;

        public TpbxTokenAuthorizationFilter(ISettings settings)
        {
            _settings = settings;
        }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            // Local requests return here, so no token is read and no principal is set for them.
            if (_settings.AllowLocalhost && IsLocalHost(actionContext))
            {
                return true;
            }

            // Resolved per request from the controller's dependency resolver rather than passed to
            // the constructor.
            var tokenDataManager = (ITokenDataManager)
                actionContext.ControllerContext.Configuration.DependencyResolver.GetService(typeof(ITokenDataManager));

            // Each extractor returns null when its source has no token, so the chain falls through
            // to the next source.
            var token = ExtractFromSessionCookie(actionContext)
                        ?? ExtractAuthorizationHeader(actionContext)
                        ?? ExtractTokenFromUriParameters(actionContext);

            if (token == null)
            {
                return false;
            }

            if (!OnAuthorizeUser(tokenDataManager, token.Name, token.Token))
            {
                return false;
            }

            // The token itself serves as the identity, and ConfigureDevice is the only role given.
            var principal = new GenericPrincipal(token, new[] { "ConfigureDevice" });
            Thread.CurrentPrincipal = principal;

            // Set principal on current context in case executing inside an HttpContext
            if (HttpContext.Current != null)
                HttpContext.Current.User = principal;

            return base.IsAuthorized(actionContext);
        }

        private TpbxToken ExtractFromSessionCookie(HttpActionContext actionContext)
        {
            var cookieValue = actionContext?.Request?.Headers?.GetCookies()?.SelectMany(c => c.Cookies)?.FirstOrDefault(c => c.Name.Equals(CookieExtension.HubSessionCookieName))?.Value;

            return cookieValue == null ? null : new TpbxToken(cookieValue);
        }

        private TpbxToken ExtractTokenFromUriParameters(HttpActionContext actionContext)
        {
            var queryParams = actionContext?.Request?.RequestUri?.ParseQueryString();

            if (queryParams == null)
            {
                return null;
            }

            // When no key matches, FirstOrDefault yields a default pair whose Value is null, so
            // the method returns null.
            var token = queryParams.ToDictionary().FirstOrDefault(pair => "token".Equals(pair.Key, StringComparison.OrdinalIgnoreCase));

            return token.Value == null ? null : new TpbxToken(token.Value);
        }

        public virtual bool OnAuthorizeUser(ITokenDataManager tokenDataManager, string username, string password)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return false;
            }

            return tokenDataManager.Action(action =>
            {
                action.Cancel();
                var token = action.Data;

                // The supplied value must match the stored token exactly, with an ordinal,
                // case-sensitive comparison.
                if (!string.Equals(password, token.Token))
                {
                    return false;
                }

                // Passes only while the token is younger than the timeout, compared against
                // UtcNow: created at 10:00 with 8 hours, it passes until just before 18:00.
                return token.Created.AddHours(_settings.SessionTimeoutHours) > DateTime.UtcNow;
            }, false);
        }

        protected virtual TpbxToken ExtractAuthorizationHeader(HttpActionContext actionContext)
        {
            string token = null;
            var authorization = actionContext.Request.Headers.Authorization;
            // The scheme match is case-sensitive, and surrounding double quotes are stripped from
            // the value.
            if (authorization != null && authorization.Scheme == "Bearer")
            {
                token = authorization.Parameter?.Trim('"');
            }

            return !string.IsNullOrEmpty(token) ? new TpbxToken(token) : null;
        }

        private bool IsLocalHost(HttpActionContext actionContext)
        {
            return actionContext.Request.IsLocal();
        }
    }
}
