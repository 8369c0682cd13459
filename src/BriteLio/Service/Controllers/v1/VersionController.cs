using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Hosting;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Service.Controllers.v1;

/// <summary>
/// The web-api controller for maintenance data.
/// </summary>
public class VersionController : AppController
{
    /// <summary>
    /// Initializes a new instance of the VersionController class.
    /// </summary>
    public VersionController(IWebHostEnvironment environment, IMaintenanceDataManager manager, IIndexCache indexCache,
        IHost host, ISettings settings, ILogService logService, IFileSystem fs) 
        : base(manager, indexCache, host, settings, logService, fs, environment) { }

    /// <summary>
    /// Returns maintenance system status data.
    /// </summary>
    [HttpGet]
    [ValidateModel]
    [AllowAnonymous]
    [AllowAnyVersion]
    public SystemStatus GetConfig()
    {
        // Anonymous and version independent, so a client can read the system status before it has
        // a token or a matching app version.
        return GetSystemStatus();
    }


}
