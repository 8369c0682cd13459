/*
 * Reads and saves the SNMP manager's global settings and its default proxy switch. Global settings
 * come straight from the manager data, and saves go to the task manager as commands that return a
 * task reference. The default-proxy view combines two sources. It takes the proxy flag from the
 * SNMP manager data and derives whether the agent is enabled from the separate agent data. A
 * missing config from either manager counts as disabled, never as an error.
 */
using BriteLio.Common.Logging;
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Commands.SNMP;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.SNMP;
using BriteLio.Transport.Models.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace BriteLio.Service.Controllers.v1
{
    public class SnmpManagerController : BaseApiController
    {
        #region Instance Fields

        private readonly ITaskManager _taskManager;
        private readonly ISnmpManagerManager _managerManager;
        private readonly ISnmpAgentManager _agentManager;

        #endregion
        #region Constructors and Destructors

        public SnmpManagerController(
            ISnmpManagerManager managerManager,
            ISnmpAgentManager agentManager, 
            ITaskManager taskManager, IHost host, ISettings settings, ILogService logService) 
            : base(host, settings, logService)
        {
            _taskManager = taskManager;
            _managerManager = managerManager;
            _agentManager = agentManager;
        }

        #endregion
        #region Public Methods

        [HttpPost]
        [ValidateModel]
        public TaskReference SetGlobalSnmpConfig([FromBody] SnmpGlobalConfig config)
        {
            // The posted config is queued for saving without any model validation attribute and
            // without being changed first.
            return _taskManager.Enqueue(new SnmpManagerDefaultSaveCommand(_managerManager, config));
        }

        [HttpGet]
        public SnmpGlobalConfig GetGlobalSnmpConfig()
        {
            return _managerManager.GetData();
        }

        [HttpGet]
        public SnmpProxyConfig GetDefaultProxy()
        {
            var managerConfig = _managerManager.GetData();
            // A null manager config or a null ProxyEnabled value both count as false.
            var isEnabled = managerConfig?.ProxyEnabled == true;
            var agentConfig = _agentManager.GetData();
            // The agent counts as enabled if either version is on. For example, V1Enabled false
            // and V3Enabled true gives true.
            var isAgentEnabled = agentConfig != null && (agentConfig.V1Enabled || agentConfig.V3Enabled);
                
            
            return new SnmpProxyConfig
            {
                IsEnabled = isEnabled,
                IsAgentEnabled = isAgentEnabled
            };
        }

        [HttpPost]
        public TaskReference SetDefaultProxy([FromBody] SnmpProxyConfig proxy)
        {
            // The whole posted proxy object is passed to the save command, including the
            // IsAgentEnabled value that the GET derives.
            return _taskManager.Enqueue(new SnmpProxySaveCommand(_managerManager, proxy));
        }

        #endregion
    }
}
