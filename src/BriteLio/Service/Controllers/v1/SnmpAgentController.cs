/*
 * Reads and saves the SNMP agent settings for v1/v2c, for v3, and for both together. Every config
 * that comes in or goes out passes through MakeReadOnly, which sets WriteRight to false on the v1
 * and v3 sections. Because of this, write access is neither accepted from a client nor reported to
 * one. Saves aren't done during the request. Each one is wrapped in a save command and queued on
 * the task manager, and the caller receives a task reference. Reads return the data manager's
 * current config, or null when a section is missing.
 */
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common;
using BriteLio.Common.Logging;
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Commands.SNMP;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.SNMP;
using BriteLio.Transport.Models.SNMP.V1;
using BriteLio.Transport.Models.SNMP.V3;
using BriteLio.Transport.Models.Tasks;

namespace BriteLio.Service.Controllers.v1
{
    [RestrictTheme(Theme.TypeC)]
    public class SnmpAgentController : BaseApiController
    {
        #region Instance Fields

        private readonly ITaskManager _taskManager;
        private readonly ISnmpAgentManager _snmpDataManager;

        #endregion
        #region Constructors and Destructors

        public SnmpAgentController(
            ISnmpAgentManager snmpDataManager,
            ITaskManager taskManager, IHost host, ISettings settings, ILogService logService) 
            : base(host, settings, logService)
        {
            _taskManager = taskManager;
            _snmpDataManager = snmpDataManager;
        }


        #endregion

        [HttpPost]
        [ValidateModel]
        public TaskReference SetV1AgentConfig([FromBody] SnmpAgentConfig config)
        {
            // Only V1Enabled and V1Config are taken from the posted body, so any v3 fields in it
            // are ignored here.
            var input = new SnmpV1V2cSaveCommand.SnmpV1SaveModel()
            {
                manager = _snmpDataManager,
                enabled = config.V1Enabled,
                input = MakeReadOnly(config.V1Config),
                uninitialized = true
            };
            // The reference for the queued v1/v2c save is returned straight to the caller.
            return _taskManager.Enqueue(new SnmpV1V2cSaveCommand(input));
        }

        [HttpGet]
        [ValidateModel]
        public SnmpV1Config GetV1AgentConfig()
        {
            var snmpAgentConfig = _snmpDataManager.GetData();
            // A null agent config or a null v1 section gives a null response.
            var config = snmpAgentConfig?.V1Config;
            return MakeReadOnly(config);
        }

        [HttpPost]
        [ValidateModel]
        public TaskReference SetV3AgentConfig([FromBody] SnmpAgentConfig config)
        {
            // Mirrors the v1 save and takes only V3Enabled and V3Config from the body.
            var input = new SnmpAgentV3SaveCommand.SnmpAgentV3SaveModel() {
                manager = _snmpDataManager,
                input = MakeReadOnly(config.V3Config),
                enabled = config.V3Enabled,
                uninitialized = true
            };
            return _taskManager.Enqueue(new SnmpAgentV3SaveCommand(input));
        }

        [HttpGet]
        [ValidateModel]
        public SnmpV3Config GetV3AgentConfig()
        {
            var snmpAgentConfig = _snmpDataManager.GetData();
            var config = snmpAgentConfig?.V3Config;
            return MakeReadOnly(config);
        }

        [HttpPost]
        [ValidateModel]
        public TaskReference SetAgentConfig([FromBody] SnmpAgentConfig config)
        {
            // The posted object is changed in place, and the same instance is passed to the
            // combined save command.
            config = MakeReadOnly(config);
            return _taskManager.Enqueue(new SnmpAgentSaveCommand(_snmpDataManager, config));
        }

        [HttpGet]
        [ValidateModel]
        public SnmpAgentConfig GetAgentConfig()
        {
            // The whole config is returned, with write access cleared in both sections.
            var config = _snmpDataManager.GetData();
            return MakeReadOnly(config);
        }

        /// <summary>
        /// A null config stays null. Otherwise each section is handled by its own overload, and the
        /// same object is returned.
        /// </summary>
        private SnmpAgentConfig MakeReadOnly(SnmpAgentConfig config)
        {
            if (config == null)
            {
                return null;
            }

            config.V1Config = MakeReadOnly(config.V1Config);
            config.V3Config =  MakeReadOnly(config.V3Config);
            return config;
        }

        private SnmpV1Config MakeReadOnly(SnmpV1Config config)
        {
            if (config == null)
            {
                return null;
            }

            // Any posted value is overwritten, so a body with WriteRight = true is saved as false.
            config.WriteRight = false;

            return config;
        }

        private SnmpV3Config MakeReadOnly(SnmpV3Config config)
        {
            if (config == null)
            {
                return null;
            }

            // Same rule for v3: write access is always cleared before saving or returning.
            config.WriteRight = false;

            return config;
        }
    }
}
