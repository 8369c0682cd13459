/*
 * Serves printer driver lookups: a free-text search over the driver mapping, and a list of
 * distinct vendors.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common;
using BriteLio.Common.Logging;
using BriteLio.Common.Extensions;
using BriteLio.Config.Data.Backend.Mup;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.Mup;

namespace BriteLio.Service.Controllers.v1
{
    [RestrictTheme(Theme.TP, Theme.OB)]
    public class MupDriverController : BaseApiController
    {
        private readonly IMupDriverBackend _driverBackend;

        public MupDriverController(IHost host, ISettings settings, ILogService logService, IMupDriverBackend driverBackend)
            : base(host, settings, logService)
        {
            _driverBackend = driverBackend;
        }

        [HttpGet]
        public IEnumerable<MupDriverItem> GetDriverList(string searchText)
        {
            // A blank search returns an empty list without loading the mapping.
            if (searchText.IsNullOrWhitespace())
            {
                return new MupDriverList();
            }

            var forceDriverFilter = false;
            // A leading asterisk sets forceDriverFilter, which is passed on to the mapping search.
            if (searchText.StartsWith('*'))
            {
                forceDriverFilter = true;
            }

            // All asterisks are removed, the text is lower-cased and split on single spaces. For
            // example, "*HP LaserJet" becomes "hp" and "laserjet" with the flag set; a double
            // space yields an empty term.
            var searchList = searchText.Replace("*", "").ToLower().Split(' ');
            var mapping = _driverBackend.LoadData().ToArrayOptimized();
            return _driverBackend.GetPrinterToDriverMapping(mapping, searchList, forceDriverFilter);
        }

        [HttpGet]
        public IEnumerable<string> GetVendor()
        {
            var mapping = _driverBackend.LoadData();
            // Returns each vendor name found in the mapping without repeats.
            return mapping.SelectUnique(entry => entry.Vendor);
        }
    }
}
