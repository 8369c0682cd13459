/*
 * Reads and saves the ezeep hub gateway settings held by IEzeepGatewayBackend. GET returns the
 * result of LoadData directly, while POST queues SaveData on the task manager and answers with a
 * task reference.
 */
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Logging;
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Backend.ezeepGateway;
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.EzeepHubGateway;
using BriteLio.Transport.Models.Tasks;
using System;

namespace BriteLio.Service.Controllers.v1
{
    public class EzeepGatewayController : BaseApiController
    {
        private readonly IEzeepGatewayBackend _ezeepGatewayBackend;
        private readonly ITaskManager _taskManager;

        public EzeepGatewayController(IEzeepGatewayBackend ezeepGatewayBackend, ITaskManager taskManager, 
            IHost host, ISettings settings, ILogService logService) : base(host, settings, logService)
        {
            _taskManager = taskManager;
            _ezeepGatewayBackend = ezeepGatewayBackend;
        }

        [HttpGet]
        public EzeepHubGatewayBase Config()
        {
            return _ezeepGatewayBackend.LoadData();
        }

        [HttpPost]
        public TaskReference Config([FromBody] EzeepHubGatewayBase config)
        {
            // The queued lambda captures the posted config and saves it later; the reference
            // carries the id from Enqueue and a 30-second timeout.
            return new TaskReference
            {
                TaskId = _taskManager.Enqueue(() => _ezeepGatewayBackend.SaveData(config)),
                TimeOut = TimeSpan.FromSeconds(30)
            };
        }
    }
}
