/*
 * Exposes HTTP endpoints for reading and saving global SNMP manager settings and a proxy setting.
 * Reads return data straight from the manager stores. Writes are wrapped in save commands and
 * enqueued on the task manager, so callers get back a task reference rather than the saved data.
 * The proxy read combines the global proxy flag with whether the agent has V1 or V3 enabled.
 */
using System.Threading;
using System.Web.Http;
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Common.Tasks;
using DalroTo.BriteLio.Config.Data.Commands.SNMP;
using DalroTo.BriteLio.Config.Data.Manager;
using DalroTo.BriteLio.Config.Hosting;
using DalroTo.BriteLio.Service.Extensions;
using DalroTo.BriteLio.Service.Attribute.Filter;
using DalroTo.BriteLio.Transport.Models.SNMP;

namespace DalroTo.BriteLio.Service.Controllers.v1
{
    public class SnmpManagerController : BaseApiController
    {
        private readonly ITaskManager _taskManager;
        private readonly ISnmpManagerManager _managerManager;
        private readonly ISnmpAgentManager _agentManager;

        public SnmpManagerController(ISnmpManagerManager managerManager, ISnmpAgentManager agentManager, ITaskManager taskManager, IHost host, ISettings settings, ILogService logService)
           : base(host, settings, logService)
        {
            _taskManager = taskManager;
            _managerManager = managerManager;
            _agentManager = agentManager;
        }

        [HttpGet]
        public SnmpGlobalConfig GetGlobalSnmpConfig()
        {
            return _managerManager.GetData();
        }

        [HttpGet]
        public SnmpProxyConfig GetDefaultProxy()
        {
            // Both flags start false, so if either config is null the response reports that part
            // as disabled instead of failing.
            bool isEnabled = false;
            bool isAgentEnabled = false;

            SnmpGlobalConfig conf = _managerManager.GetData();
            if (conf != null)
            {
                isEnabled = conf.ProxyEnabled;
            }
            SnmpAgentConfig agentConfig = _agentManager.GetData();
            if (agentConfig != null)
            {
                isAgentEnabled = agentConfig.V1Enabled || agentConfig.V3Enabled;
            }
            return new SnmpProxyConfig() {IsEnabled =  isEnabled, IsAgentEnabled = isAgentEnabled};
        }

        [HttpPost]
        [ValidateModel]
        public Transport.Models.Tasks.TaskReference SetGlobalSnmpConfig(SnmpGlobalConfig config)
        {
            // The null cast gives the argument a type, so no cancellation source is attached to
            // the queued save.
            return _taskManager.Enqueue(new SnmpManagerDefaultSaveCommand(_managerManager, config, true), (CancellationTokenSource)null);
        }

        [HttpPost]
        public Transport.Models.Tasks.TaskReference SetDefaultProxy(SnmpProxyConfig proxy)
        {
            // Proxy saves go through the same task queue and likewise return only a task
            // reference.
            return _taskManager.Enqueue(new SnmpProxySaveCommand(_managerManager, proxy, true), (CancellationTokenSource)null);
        }
    }
}
