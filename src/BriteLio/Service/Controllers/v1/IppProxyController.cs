/*
 * Exposes two read-only GET endpoints that return the IPP proxy processes and IPP proxy service
 * files reported by the shell interactor.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Logging;
using BriteLio.Config.Hosting;
using System.Collections.Generic;

namespace BriteLio.Service.Controllers.v1
{
    public class IppProxyController : BaseApiController
    {
        private readonly IMupShellInteractor _mupShell;

        public IppProxyController(IHost host, ISettings settings, ILogService logService, IMupShellInteractor shellInteractor) 
            : base(host, settings, logService)
        {
            _mupShell = shellInteractor;
        }

        /// <summary>
        /// AllowAnonymous lets both endpoints be called without an authenticated user.
        /// </summary>
        [HttpGet, AllowAnonymous]
        public IEnumerable<string> Process()
        {
            return _mupShell.GetIppProxyProcesses();
        }

        [HttpGet, AllowAnonymous]
        public IEnumerable<string> ServiceFiles()
        {
            return _mupShell.GetIppProxyServiceFiles();
        }
    }
}
