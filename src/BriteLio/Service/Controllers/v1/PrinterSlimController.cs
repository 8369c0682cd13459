/*
 * Returns how many printers in the internal backend's loaded configuration are flagged as new, as
 * a plain integer.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Backend.Service;
using BriteLio.Config.Hosting;

namespace BriteLio.Service.Controllers.v1
{
    public class PrinterSlimController : BaseApiController
    {
        #region Instance Fields

        private readonly IInternalPrinterBackend _internalPrinterBackend;

        #endregion
        #region Constructors and Destructors

        public PrinterSlimController(IHost host, ISettings settings, ILogService logService, 
            IInternalPrinterBackend internalPrinterBackend) 
            : base(host, settings, logService)
        {
            _internalPrinterBackend = internalPrinterBackend;
        }

        #endregion

        [HttpGet]
        public int GetNewCount()
        {
            var config = _internalPrinterBackend.LoadData();
            // A null configuration or a null printer list counts as 0. For example, printers
            // flagged true, false and true give 2.
            return config?.Printers?.Count(p => p.New) ?? 0;
        }
    }
}
