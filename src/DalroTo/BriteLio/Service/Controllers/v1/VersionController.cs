using System.Diagnostics.CodeAnalysis;
using System.Web.Http;
using DalroTo.BriteLio.Common.Constants.HTTP;
using DalroTo.BriteLio.Common.Constants.HTTP.Header;
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Config.Data.Manager;
using DalroTo.BriteLio.Config.Data.Manager.Interfaces;
using DalroTo.BriteLio.Config.Hosting;
using DalroTo.BriteLio.Config.Permissioning.Authorization;
using DalroTo.BriteLio.Service.Attribute.Filter;
using DalroTo.BriteLio.Service.System;
using DalroTo.BriteLio.Service.SystemNotification;
using DalroTo.BriteLio.Transport.Converter;
using DalroTo.BriteLio.Transport.Converter.Transport.Maintenance;
using DalroTo.BriteLio.Transport.Models.Inventory;
using DalroTo.BriteLio.Transport.Models.Maintenance;
using DalroTo.BriteLio.Transport.Models.Server;
using DalroTo.BriteLio.Transport.Models.Server.v1;
using DalroTo.BriteLio.Transport.Models.System;
using DalroTo.BriteLio.Transport.Models.System.v1;

namespace DalroTo.BriteLio.Service.Controllers.v1
{
    /// <summary>
    /// Thin controller: every dependency is handed unchanged to AppController, and the class keeps
    /// no state of its own. Code coverage tools skip it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class VersionController : AppController
    {
        /// <summary>
        /// create an instance of the version controller
        /// </summary>
        /// <param name="manager">the maintenance data manager used to fetch data</param>
        /// <param name="indexCache">the index cache used to fetch data</param>
        /// <param name="host">the IIS host</param>
        /// <param name="settings">the IIS application settings</param>
        /// <param name="logService">the log service writer</param>
        public VersionController(IMaintenanceDataManager manager, IIndexCache indexCache, IHost host, ISettings settings, ILogService logService)
            : base(manager, indexCache, host, settings, logService) { }

        /// <summary>
        /// Get the current status of the WebUI identity, licence, configuration and security
        /// </summary>
        /// <returns>a <see cref="SystemStatus"/> detailing the overall success and reasons for failure</returns>
        [HttpGet, ValidateModel, AllowAnonymous, AllowAnyVersion]
        public SystemStatus GetConfig()
        {
            // AllowAnonymous makes Web API skip authorization, so whatever GetSystemStatus returns
            // reaches callers who have not signed in. Keep that in mind before adding detail to
            // the status. The result is built entirely by the base class, so changes to what is
            // reported belong there.
            return GetSystemStatus();
        }
    }
}
