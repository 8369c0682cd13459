/*
 * Exposes HTTP endpoints that change the stored password and hidden flag, return the security
 * config with its password blanked, and issue or clear a session token cookie. Token checks the
 * posted password against the stored value with PasswordHashUtility.ValidatePassword, then puts a
 * new token config in place of the stored one and returns it. Any failed check goes through
 * ReturnInvalidPassword, which logs and throws, so later steps run only after earlier checks pass.
 * Writes go through the data managers' Action callbacks; reads use GetData.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using DalroTo.BriteLio.Common.Extensions.Security;
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Service.Attribute.Filter;
using DalroTo.BriteLio.Config.Data.Manager;
using DalroTo.BriteLio.Config.Data.Manager.Interfaces;
using DalroTo.BriteLio.Config.Hosting;
using DalroTo.BriteLio.Service.Extensions;
using DalroTo.BriteLio.Transport.Models;
using DalroTo.BriteLio.Transport.Models.Authentication;

namespace DalroTo.BriteLio.Service.Controllers.v1
{
    [ExcludeFromCodeCoverage]
    // ReSharper disable once UnusedType.Global
    public class SecurityController : BaseApiController
    {
        private readonly ISecurityDataManager _securityDataManager;
        private readonly ITokenDataManager _tokenDataManager;

        /// <summary>
        /// Tags for the log entries this controller writes.
        /// </summary>
        private enum L
        {
            PasswordChanged,
            HideDevice,
            Error
        }

        public SecurityController(ISecurityDataManager securityDataManager, ITokenDataManager tokenDataManager, IHost host , ISettings settings, ILogService logService)
            : base(host, settings, logService)
        {
            _securityDataManager = securityDataManager;
            _tokenDataManager = tokenDataManager;
        }

        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage ChangePassword(ChangePasswordData data)
        {
            // The change is made on the action object that Action passes in; the success log and
            // 200 response are reached only if this call returns without throwing.
            _securityDataManager.Action(action =>
                {
                    _securityDataManager.ChangePassword(action, data);
                });
            Log.Write(L.PasswordChanged, "Password successfully changed.");
            return Request.CreateResponse(HttpStatusCode.OK);
        }


        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage ChangeSecurity(ChangeSecurityData data)
        {
            // Action returns the resulting data, and the log message reads IsHidden from that
            // returned value rather than from the request.
            var res = _securityDataManager.Action(action =>
            {
                action.Data.IsHidden = data.IsHidden;
            });
            Log.Write(L.HideDevice, $"Device is set to {(res.IsHidden ? "hidden" : "shown")}");
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpGet]
        [ValidateModel]
        public SecurityConfig GetConfig()
        {
            var conf = _securityDataManager.GetData();
            // The password field is emptied so the stored password value is not sent in the
            // response.
            conf.Password = string.Empty;
            return conf;
        }

        [HttpPost]
        [ValidateModel]
        public HttpResponseMessage LogOut()
        {
            var response = Request.CreateResponse(HttpStatusCode.Accepted);
            // The current token config is handed to RemoveCookie, which builds the returned 202
            // response.
            return response.RemoveCookie(Request, _tokenDataManager.GetData(), Log);
        }

        [HttpPost]
        [ValidateModel]
        [AllowAnonymous]
        public HttpResponseMessage Token(AuthenticationData data)
        {
            // ReturnInvalidPassword always throws, so each failing check ends the request with the
            // same error while logging its own reason.
            if (string.IsNullOrWhiteSpace(data?.Password))
            {
                ReturnInvalidPassword("Can not authorize. No data received.");
            }
            var curSecurityConfig = _securityDataManager.GetData();
            if (string.IsNullOrWhiteSpace(curSecurityConfig?.Password))
            {
                ReturnInvalidPassword("Can not authorize. No data loaded.");
            }
            if (!PasswordHashUtility.ValidatePassword(data?.Password, curSecurityConfig?.Password))
            {
                ReturnInvalidPassword("Can not authorize. Password invalid.");
            }
            // Every successful login assigns a freshly created TokenConfig, replacing the
            // previously stored one.
            var curTokenConfig = _tokenDataManager.Action(action =>
                {
                    action.Data = TokenConfig.CreateInstance();
                });
            if (string.IsNullOrWhiteSpace(curTokenConfig.Token))
            {
                ReturnInvalidPassword("Can not authorize. Create Token Failed.");
            }
            var response = Request.CreateResponse(HttpStatusCode.Accepted, curTokenConfig);
            // The token goes into a session cookie given Settings.SessionTimeoutHours, and the
            // token config is also sent in the 202 body.
            return response.AddSessionCookie(Request, curTokenConfig.Token, Settings.SessionTimeoutHours, Log);
        }

        private void ReturnInvalidPassword(string logMessage)
        {
            // The error key and the "Password" member name are identical for every failure, so the
            // client cannot tell which check failed.
            var validationResult = new System.ComponentModel.DataAnnotations.ValidationResult("ERROR_PASSWORD_CUR_INCORRECT", new[] { "Password" });
            Log.Write(L.Error, logMessage);
            throw new System.ComponentModel.DataAnnotations.ValidationException(validationResult, null, null);
        }

    }
}
