/*
 * Authorization filter that rejects a request whose UI version differs from the frontend version
 * held in maintenance data, answering 403 with VERSION_MISMATCH_PLEASE_RELOAD_APPLICATION.
 * IsAuthorized first honours AllowAnyVersionAttribute on the action or controller. It then
 * compares the version from GetUiVersion with the configured Frontend value. The version is looked
 * up in the query string, the raw URL and the path info, in that order, and cached in the request
 * properties. The logger and data manager are resolved per request from the dependency resolver,
 * and failures there yield null instead of throwing.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Config.Data.Manager;
using DalroTo.BriteLio.Transport.Models.Maintenance;

namespace DalroTo.BriteLio.Service.Attribute.Filter
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]

    public class VersionAuthorizationFilter : AuthorizationFilterAttribute
    {
        public const string VersionPropertyName = "uiversion";
        /// <summary>
        /// Captures the segment after /UI/, which must be followed by another slash:
        /// /app/UI/2.3.1/main.js gives 2.3.1, while /app/UI/2.3.1 does not match.
        /// </summary>
        readonly Regex VersionRx = new Regex(@"/UI/([^/]+)/", RegexOptions.Compiled);

        private ILogHandler _log;

        public override bool AllowMultiple => false;


        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (!IsAuthorized(actionContext))
            {
                HandleUnauthorizedRequest(actionContext);
            }
        }

        protected virtual bool IsAuthorized(HttpActionContext actionContext)
        {
            // Reassigned on every call, so the field holds the handler of the most recent request.
            _log = TryGetLogHandler(actionContext);
            var uiVersion = GetUiVersion(actionContext.ControllerContext);
            var isAuthorized = false;
            try
            {
             isAuthorized = AllowAnyVersion(actionContext)
                          || CheckVersion(actionContext, uiVersion);
            }
            finally
            {
                // Runs in finally so the result is logged even when the check throws; in that case
                // isAuthorized is still false when logged.
                _log?.Write(L.IsAuthorised, new {uiVersion, isAuthorized});
            }
            
            return isAuthorized;
        }

        private bool CheckVersion(HttpActionContext actionContext, string version)
        {
            // When no version was found the request passes.
            if (string.IsNullOrEmpty(version))
                return true;

            var mgr = TryGetMaintenanceDataManager(actionContext);
            var config = mgr?.GetData();
            var frontend = config?.Frontend;

            // An unresolved manager or missing config leaves frontend null, which denies the
            // request. The comparison is exact and case-sensitive.
            return frontend != null && frontend == version;
        }

        protected virtual void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
            var err = new { Errors = new [] {"VERSION_MISMATCH_PLEASE_RELOAD_APPLICATION"} };
            actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden, err);
        }

        protected virtual bool AllowAnyVersion(HttpActionContext actionContext)
        {
            return actionContext.ActionDescriptor.GetCustomAttributes<AllowAnyVersionAttribute>().Any()
                || actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AllowAnyVersionAttribute>().Any();
        }


        public string GetUiVersion(HttpControllerContext controllerContext)
        {
            var props = controllerContext.Request.Properties;
            // The cache key is set even when no version was found, so a later call returns the
            // cached null without searching again.
            if (props.ContainsKey(VersionPropertyName))
            {
                return props[VersionPropertyName] as string;
            }
            var http = GetHttpContext(controllerContext);

            var version = ExtractVersionFromParams(controllerContext)
                       ?? ExtractVersionFromUrl(http?.Request.RawUrl)
                       ?? ExtractVersionFromUrl(http?.Request.PathInfo);
            props[VersionPropertyName] = version;
            return version;
        }
        
        static HttpContextWrapper GetHttpContext(HttpControllerContext ctrlCtx)
        {
            object ctx;
            // Without this property, or if it holds another type, both URL fallbacks receive null
            // and return null.
            if (!ctrlCtx.Request.Properties.TryGetValue("MS_HttpContext", out ctx))
                return null;

            return ctx as HttpContextWrapper;
        }

        /// <summary>
        /// Only the first query pair named exactly uiversion counts. A query of ?uiversion= yields
        /// an empty string, which stops the URL fallbacks and then passes CheckVersion.
        /// </summary>
        private string ExtractVersionFromParams(HttpControllerContext ctrlCtx)
        {
            return ctrlCtx.Request.GetQueryNameValuePairs()
                .Where(kvp => kvp.Key == VersionPropertyName)
                .Select(kvp => kvp.Value)
                .FirstOrDefault();
        }

        private string ExtractVersionFromUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;

            var match = VersionRx.Match(url);
            if (!match.Success)
                return null;

            return match.Groups[1].Value;
        }

        private string LogExtractionMethod(string version, [CallerMemberName] string member = "")
        {
            _log?.Write(L.Extract, new {member, version});

            return version;
        }

        private ILogHandler TryGetLogHandler(HttpActionContext actionContext)
        {
            try
            {
                // If the resolver returns null, the call on it throws and the catch turns that
                // into a null handler, so logging is skipped.
                return ((ILogService) actionContext.ControllerContext.Configuration.DependencyResolver.GetService(typeof(ILogService)))
                    .GetHandler(this);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private IMaintenanceDataManager TryGetMaintenanceDataManager(HttpActionContext actionContext)
        {
            try
            {
                return (IMaintenanceDataManager)actionContext.ControllerContext.Configuration.DependencyResolver.GetService(typeof(IMaintenanceDataManager));
            }
            catch (Exception)
            {
                return null;
            }
        }

        enum L
        {
            Extract,
            IsAuthorised,
        }
    }
}
