/*
 * Exposes read-only CUPS queries as GET endpoints. Each one passes its query parameters straight
 * to ICupsManager and returns that manager's string list unchanged.
 */
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Manager;
using BriteLio.Config.Hosting;
using System.Collections.Generic;

namespace BriteLio.Service.Controllers.v1
{
    public class CupsController : BaseApiController
    {

        private ICupsManager _cupsManager;

        public CupsController(IHost host, ISettings settings, ILogService logService, ICupsManager cupsManager) : base(host, settings, logService)
        {
            _cupsManager = cupsManager;
        }

        [HttpGet]
        public List<string> GetSupportedModels(string model, string manufacturer)
        {
            return _cupsManager.GetSupportedModels(model, manufacturer);
        }

        [HttpGet]
        public List<string> GetPrinters()
        {
            return _cupsManager.GetPrinters();
        }

        [HttpGet]
        public List<string> GetJobs(int? state)
        {
            // A missing state arrives as null and is forwarded as null, so any filtering by state
            // is left to the manager.
            return _cupsManager.GetJobs(state);
        }
    }
}
