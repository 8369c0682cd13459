/*
 * Reads and saves the device's proxy configuration. A read returns the data manager's current
 * proxy settings inside a log section. A save logs the posted settings and then hands two commands
 * to the task manager in a single call, a proxy save followed by a reboot. The save isn't applied
 * within the request: the caller gets back a task reference that it can use to follow the work.
 * Both actions wrap their work in a LogSection whose using block closes the section when the
 * method returns.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Logging;
using BriteLio.Common.Sections;
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Commands.Network;
using BriteLio.Config.Data.Commands.System;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.Network;
using BriteLio.Transport.Models.Tasks;

namespace BriteLio.Service.Controllers.v1
{
    [ExcludeFromCodeCoverage]
    public class ProxyController : BaseApiController
    {
        #region Instance Fields

        private readonly ITaskManager _taskManager;
        private readonly IProxyDataManager _proxyDataManager;
        private readonly IMaintenanceDataManager _maintenanceDataManager;

        #endregion
        #region Constructors and Destructors

        public ProxyController(ILogService logService,
            ITaskManager taskManager, 
            IHost host, ISettings settings,
            IProxyDataManager proxyDataManager,
            IMaintenanceDataManager maintenanceManager) : base(host, settings, logService)
        {
            _taskManager = taskManager;
            _proxyDataManager = proxyDataManager;
            _maintenanceDataManager = maintenanceManager;
        }

        #endregion

        [HttpGet]
        [ValidateModel]
        public ProxyConfig Proxy()
        {
            using (new LogSection(Log, nameof(Proxy)))
            {
                return _proxyDataManager.GetData();
            }
        }

        [HttpPost]
        [ValidateModel]
        public TaskReference Proxy([FromBody]ProxyConfig data)
        {
            using (new LogSection(Log, nameof(Proxy)))
            {
                // The whole posted configuration is written to the debug log before it is queued.
                Log.Debug(data);

                // The save and reboot commands are passed in this order, so the reboot is queued
                // behind the proxy save.
                var taskReference = _taskManager.Enqueue(
                    new ProxySaveCommand(_proxyDataManager, data),
                    new RebootCommand(Host, _maintenanceDataManager));

                // Only the last of the returned references goes back to the caller, not one for
                // each command.
                return taskReference.Last();
            }
        }
    }
}
