/*
 * Lets clients read and change the ezeep connector settings stored in the service configuration.
 * It also starts pairing, sign-in, sign-out and connector deletion through IEzeepManager. Saving,
 * sign-in and sign-out run as commands on the task manager, and their endpoints return the
 * TaskReference from Enqueue; pairing and deletion are awaited directly. The GET view reports only
 * whether an access token exists, never the token itself.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using BriteLio.Common.Logging;
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Commands.Ezeep;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Ezeep;
using BriteLio.Transport.Models.Service;
using System.Threading.Tasks;

namespace BriteLio.Service.Controllers.v1
{
    [Attribute.Filter.RestrictTheme(Common.Theme.PaperCut)]
    public class EzeepController : BaseApiController
    {

        private readonly ITaskManager _taskManager;
        private readonly IEzeepManager _ezeepManager;
        private readonly IServiceDataManager _serviceDataManager;

        public EzeepController(
            IServiceDataManager serviceDataManager,
            IEzeepManager ezeepManager, 
            ITaskManager taskManager,
            IHost host,
            ISettings settings,
            ILogService logService) : base(host, settings, logService)
        {
            _taskManager = taskManager;
            _ezeepManager = ezeepManager;
            _serviceDataManager = serviceDataManager;
        }

        [HttpGet]
        public EzeepConnectorViewModel Config()
        {
            var config = _serviceDataManager.GetData().EzeepConfig;
            // A non-blank token is shown as connected, and a blank or null token as an empty
            // string.
            var accessToken = string.IsNullOrWhiteSpace(config.AccessToken) ? "" : "connected";
            return new EzeepConnectorViewModel()
            {
                AuthServer = config.AuthServer,
                AuthUrl = config.AuthUrl,
                ConnectorId = config.ConnectorId,
                ConnServer = config.ConnServer,
                OrganizationId = config.OrganizationId,
                PairingCode = config.PairingCode,
                PrintingServer = config.PrintingServer,
                Tpuid = config.Tpuid,
                AccessToken = accessToken
            };
        }

        [HttpPost]
        public TaskReference Config([FromBody] EzeepConfig config)
        {
            // Only EzeepConfig is set on the new ServiceConfig, which EzeepSaveCommand receives
            // together with the data manager.
            var serviceConfig = new ServiceConfig() { EzeepConfig = config };
            return _taskManager.Enqueue(new EzeepSaveCommand(_serviceDataManager, serviceConfig));
        }

        [HttpPost]
        public async Task TriggerPairing()
        {
            await _ezeepManager.TriggerPairing();
        }

        [HttpPost]
        public async Task Delete()
        {
            await _ezeepManager.DeleteConnector();
        }

        /// <summary>
        /// Makes the same DeleteConnector call as Delete, but is reached with an HTTP DELETE
        /// instead of a POST.
        /// </summary>
        [HttpDelete]
        public async Task Test()
        {
            await _ezeepManager.DeleteConnector();
        }

        [HttpPost]
        public TaskReference StartPolling([FromBody] EzeepConfig config)
        {
            return _taskManager.Enqueue(new EzeepSignInCommand(_ezeepManager, _serviceDataManager, config));
        }


        [HttpPost]
        public TaskReference SignOut([FromBody] SignOutRequest request)
        {
            // A missing body leaves request null, which is treated as delete false.
            var command = new EzeepSignOutCommand(_serviceDataManager, _ezeepManager, request?.Delete ?? false);
            return _taskManager.Enqueue(command);
        }

        public class SignOutRequest
        {
            [JsonProperty("delete")]
            public bool Delete { get; set; }
        }


    }//EoS
}
