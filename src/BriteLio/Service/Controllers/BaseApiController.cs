using BriteLio.Common.Logging;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace BriteLio.Service.Controllers
{
    /// <summary>
    /// Base of the API controllers: callers must be signed in and use the current UI version.
    /// </summary>
    [Authorize]
    [VersionAuthorizationFilter]
    public abstract class BaseApiController : ControllerBase
    {
        protected BaseApiController(IHost host, ISettings settings, ILogService logService)
        {
            Host = host;
            Settings = settings;
            Log = logService.GetHandler(this);
        }

        protected IHost Host { get; }
        protected ISettings Settings { get; }
        protected ILogHandler Log { get; }
    }
}
