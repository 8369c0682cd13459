/*
 * Serves the UI's index page as HTML, which IIndexCache builds from the wwwroot folder under the
 * content root and the assembly version. It also hands the maintenance manager's SystemStatus to
 * subclasses.
 */
using BriteLio.Common.Hosting;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.Maintenance;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace BriteLio.Service.Controllers
{
    /// <summary>
    /// Serves the UI's index page and the system status.
    /// </summary>
    public class AppController : BaseApiController
    {
        private readonly IMaintenanceDataManager _manager;
        private readonly IIndexCache _indexCache;
        private readonly IWebHostEnvironment _environment;

        public AppController(IMaintenanceDataManager manager, IIndexCache indexCache, IHost host, ISettings settings,
            ILogService logService, IFileSystem fs, IWebHostEnvironment environment)
            : base(host, settings, logService)
        {
            _manager = manager;
            _indexCache = indexCache;
            _environment = environment;
        }

        /// <summary>
        /// AllowAnonymous overrides the base class's Authorize, so the page loads before sign-in.
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        [AllowAnyVersion]
        public IActionResult Index()
        {
            // This is null when the assembly carries no version; otherwise it has four parts, such
            // as 1.2.0.0.
            var version = GetType().Assembly.GetName().Version?.ToString();
            return Content(_indexCache.GetIndex(Path.Combine(_environment.ContentRootPath, "wwwroot"), version), "text/html");
        }

        /// <summary>
        /// Returns the status object exactly as the manager gives it.
        /// </summary>
        protected SystemStatus GetSystemStatus()
        {
            return _manager.GetData();
        }
    }
}
