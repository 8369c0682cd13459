/*
 * Blocks requests whose UI version differs from the frontend version in the maintenance data,
 * before the rest of the pipeline runs. The version comes from the "uiversion" query value or from
 * the path. Endpoints marked to allow any version, and requests with no version, pass through.
 * Rejected requests get a 403 response with a reload error code.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Text.RegularExpressions;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Manager.Interfaces;

namespace BriteLio.Service.Attribute.Filter
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class VersionAuthorizationFilter : System.Attribute, IAsyncResourceFilter
    {
        public const string VersionPropertyName = "uiversion";
        /// <summary>
        /// Captures the segment after "/UI/" and requires a trailing slash, so "/app/UI/abc/home"
        /// yields "abc" while a path ending in "/UI/abc" does not match.
        /// </summary>
        private static readonly Regex VersionRx = new Regex(@"/UI/([^/]+)/", RegexOptions.Compiled);

        public async Task OnResourceExecutionAsync(ResourceExecutingContext context, ResourceExecutionDelegate next)
        {
            var uiVersion = GetUiVersion(context.HttpContext.Request);
            // The version check and its service lookup run only when the endpoint lacks
            // AllowAnyVersionAttribute.
            var isAuthorized = AllowAnyVersion(context) || CheckVersion(context, uiVersion);
            TryGetLogHandler(context)?.Debug(new { uiVersion, isAuthorized });
            if (!isAuthorized)
            {
                context.Result = new ObjectResult(new { Errors = new[] { "VERSION_MISMATCH_PLEASE_RELOAD_APPLICATION" } }) { StatusCode = StatusCodes.Status403Forbidden };
                // Returning without calling next skips the remaining filters and the action.
                return;
            }
            await next();
        }

        private static bool CheckVersion(ResourceExecutingContext context, string version)
        {
            if (string.IsNullOrEmpty(version))
                return true;
            var frontend = context.HttpContext.RequestServices.GetService<IMaintenanceDataManager>()?.GetData()?.Frontend;
            // A missing manager, missing data or missing frontend value denies the request.
            return frontend != null && frontend == version;
        }

        private static bool AllowAnyVersion(ResourceExecutingContext context)
        {
            return context.ActionDescriptor.EndpointMetadata.OfType<AllowAnyVersionAttribute>().Any();
        }

        /// <summary>
        /// The "uiversion" query value, else the segment after "/UI/" in the path.
        /// </summary>
        public static string GetUiVersion(HttpRequest request)
        {
            string version = request.Query[VersionPropertyName];
            if (!string.IsNullOrEmpty(version))
                return version;
            // PathBase is prepended so that a "/UI/" segment in the app's mount path is also
            // found.
            var match = VersionRx.Match(request.PathBase + request.Path);
            return match.Success ? match.Groups[1].Value : null;
        }

        private ILogHandler TryGetLogHandler(ResourceExecutingContext context)
        {
            return context.HttpContext.RequestServices.GetService<ILogService>()?.GetHandler(this);
        }
    }
}
