/*
 * Handles the admin password, the hidden or shown state of the device, and session login and
 * logout. Token checks the posted password against the stored hash, creates a new token through
 * the token data manager, and puts it in an HttpOnly, Secure, SameSite=Strict cookie. The cookie's
 * domain and path come from forwarded headers, and LogOut deletes it with the same values. Failed
 * logins drive a static backoff that all requests share. Each SetLoginTimeout call first waits for
 * any pending delay, then either resets the counter or doubles it and schedules the next delay.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Extensions.Security;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.Authentication;

namespace BriteLio.Service.Controllers.v1
{
    public class SecurityController : BaseApiController
    {
        /// <summary>
        /// Header whose first value becomes the session cookie's Path.
        /// </summary>
        private const string xEzpHubGwHeader = "X-Ezp-Hubgw";
        /// <summary>
        /// Header whose first value, when present, replaces the request host as the cookie Domain.
        /// </summary>
        private const string xOriginHostHeader = "X-Original-Host";
        private const string HubSessionCookieName = "tpbx-auth";
        private const SameSiteMode cookieSameSiteMode = SameSiteMode.Strict;

        /// <summary>
        /// Backoff in seconds, shared across all controller instances. It is 0 after a success and
        /// then becomes 2, 4, 8 and so on with each consecutive failure.
        /// </summary>
        private static int LoginTimeout;
        private static  readonly object LoginTimeoutLock = new object();
        /// <summary>
        /// Delay that the next SetLoginTimeout call awaits before changing the counter. It starts
        /// out already completed, so the first call never waits.
        /// </summary>
        private static Task TimeOutTask = Task.CompletedTask;

        #region Instance Fields

        private readonly ISecurityDataManager _securityDataManager;
        private readonly ITokenDataManager _tokenDataManager;

        #endregion
        #region Constructors and Destructors

        public SecurityController(
            ISecurityDataManager securityDataManager,
            ITokenDataManager tokenDataManager,
            IHost host, ISettings settings, ILogService logService)
             : base(host, settings, logService)
        {
            _securityDataManager = securityDataManager;
            _tokenDataManager = tokenDataManager;
        }

        #endregion

        [HttpPost]
        [ValidateModel]
        public IActionResult ChangePassword([FromBody]ChangePasswordData data)
        {
            // The password change runs inside the manager's Action callback, which passes
            // ChangePassword the action it works on.
            _securityDataManager.Action(action =>
            {
                _securityDataManager.ChangePassword(action, data);
            });

            // This is logged only if Action returned without throwing.
            Log.Information("Password successfully changed.");
            return Ok();
        }

        [HttpPost]
        [ValidateModel]
        public IActionResult ChangeSecurity([FromBody] ChangeSecurityData data)
        {
            _securityDataManager.Action(action =>
            {
                // Only IsHidden is copied from the posted data, and the rest of the security data
                // is left as it was.
                action.Data.IsHidden = data.IsHidden;
            });

            Log.Information("Device is set to " + (data.IsHidden ? "hidden" : "shown"));
            return Ok();
        }


        [HttpPost]
        [ValidateModel]
        public IActionResult LogOut()
        {
            RemoveCookie();
            return Ok();
        }

        [HttpGet]
        [ValidateModel]
        public SecurityConfig GetConfig()
        {
            var security = _securityDataManager.GetData();
            // Both the plain and the hashed password are blanked, so neither goes out in the
            // response.
            security.Password = string.Empty;
            security.HashedPassword = string.Empty;
            return security;
        }

        private async Task SetLoginTimeout(bool isPasswordCorrect)
        {
            // The wait comes before the lock because await can't be used inside a lock body. This
            // means a correct login also waits out a delay set by an earlier failure.
            await TimeOutTask;
            lock (LoginTimeoutLock)
            {
                if (isPasswordCorrect)
                {
                    LoginTimeout = 0;
                } else {
                    Log.Information($"Login Timeout {LoginTimeout}");

                    if (LoginTimeout > 0)
                    {
                        // The delay uses the value before doubling. The third failure in a row
                        // sets a 4 s delay, and the next attempt has to wait it out.
                        TimeOutTask = Task.Delay(LoginTimeout * 1000);
                    }

                    // The first failure sets 2 and schedules no delay. Later failures double the
                    // value: 2 becomes 4, and 4 becomes 8.
                    LoginTimeout = (LoginTimeout == 0) ? 2 : LoginTimeout*2;
                    // The new value goes into ModelState, and InvalidPassword then returns it in
                    // the 400 body next to the password error.
                    ModelState.AddModelError("LoginTimeout", LoginTimeout.ToString());
                }
            }           
        }

        [HttpPost]
        [ValidateModel]
        [AllowAnonymous]
        public async Task<IActionResult> Token([FromBody] AuthenticationData data)
        {
            // Verify incoming data
            if (string.IsNullOrWhiteSpace(data?.Password))
            {
                return InvalidPassword("Can not authorize. No data received.");
            }

            var security = _securityDataManager.GetData();

            if (string.IsNullOrWhiteSpace(security?.HashedPassword))
            {
                return InvalidPassword("Can not authorize. No data loaded.");
            }

            var isPasswordCorrect = PasswordHashUtility.ValidatePassword(data.Password, security.HashedPassword);

            if (!isPasswordCorrect)
            {
                // The backoff is updated and any pending delay is awaited before the 400 is sent.
                await SetLoginTimeout(false);
                return InvalidPassword("Can not authorize. Password invalid.");
            }

            // Verify new token exists
            var tokenConfig = _tokenDataManager.Action(action =>
            {
                // The stored token data is replaced with a fresh instance, and the result of
                // Action is used as the token config.
                action.Data = TokenConfig.CreateInstance();
            });

            if (string.IsNullOrWhiteSpace(tokenConfig?.Token))
            {
                return InvalidPassword("Can not authorize. Create Token Failed.");
            }

            // Authorize client
            if (isPasswordCorrect)
            {
                // The cookie is set before the backoff reset, and the reset still awaits any
                // pending delay before 202 Accepted is returned.
                AddSessionCookie(tokenConfig.Token);
                await SetLoginTimeout(true);
                return Accepted(tokenConfig);
            }

            await SetLoginTimeout(false);
            return InvalidPassword("Can not authorize.");
        }

        private IActionResult InvalidPassword(string logMessage)
        {
            Log.Information(logMessage);
            // Every rejection carries the same error key under "Password", whatever the logged
            // reason was.
            ModelState.AddModelError("Password", "ERROR_PASSWORD_CUR_INCORRECT");
            return BadRequest(ModelState);
        }

        private void AddSessionCookie(string cookieValue)
        {
            // MaxAge follows the settings. For example, SessionTimeoutHours = 8 keeps the cookie
            // for 8 hours.
            var options = new CookieOptions()
            {
                Secure = true,
                HttpOnly = true,
                SameSite = SameSiteMode.Strict,
                MaxAge = TimeSpan.FromHours(Settings.SessionTimeoutHours),
                // in case of /ezhub url-rewrite loses some cookie attrs
                Domain = ExtractOrigin(Log),
                Path = ExtractEzHubGwPath(Log)
            };

            if (Response?.Cookies == null)
            {
                Log.Information("can not set cookies.");
                return;
            }

            // If the browser already holds a cookie with the same name, domain and path, this one
            // replaces it.
            Response.Cookies.Append(HubSessionCookieName, cookieValue, options);
        }

        private void RemoveCookie()
        {
            // Same domain and path as AddSessionCookie, or the browser keeps the session cookie.
            Response.Cookies.Delete(HubSessionCookieName, new CookieOptions { Domain = ExtractOrigin(Log), Path = ExtractEzHubGwPath(Log) });
        }

        private string ExtractOrigin(ILogHandler logHandler)
        {
            // With no request host, the Domain comes out as an empty string.
            if (string.IsNullOrWhiteSpace(Request?.Host.Host))
            {
                return string.Empty;
            }

            string origin = Request.Host.Host;
            if (Request.Headers.TryGetValue(xOriginHostHeader, out var headerOrigins))
            {
                var origins = headerOrigins.ToArray();
                // If the header is present but has no values, FirstOrDefault gives null, and that
                // null is used as the Domain.
                origin = origins?.FirstOrDefault();
            }

            logHandler?.Debug($"{nameof(ExtractOrigin)} - {xOriginHostHeader}: {origin}");

            return origin;
        }

        private string ExtractEzHubGwPath(ILogHandler logHandler)
        {
            // The default path is the root, and it is kept when the request has no headers or no
            // gateway header.
            string path = "/";
            if (Request?.Headers == null)
            {
                 return path;
            }
            if (Request.Headers.TryGetValue(xEzpHubGwHeader, out var headerPath))
            {
                var paths = headerPath.ToArray();
                // If the header is present but has no values, FirstOrDefault gives a null path.
                path = paths?.FirstOrDefault();
            }

            logHandler?.Debug($"{nameof(ExtractEzHubGwPath)} - {xEzpHubGwHeader}: {path}");

            return path;
        }
    }
}
