/*
 * Serves printer discovery over HTTP. It reads the stored discovery configuration, or triggers a
 * broadcast, then filters, sorts and pages the printer list for the caller. It also writes back
 * filter settings and per-printer hidden flags. Writes go through the manager's Action callback,
 * which returns the resulting configuration. After each write, the auto-add service is started or
 * stopped to match whether discovery and automatic adding are both active.
 */
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Manager.AutoAddPrinter;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Service.Extensions;
using BriteLio.Transport.Models.DiscoverPrinter;
using System.Collections.Generic;
using System.Linq;

namespace BriteLio.Service.Controllers.v1
{
    public class FindPrinterController : BaseApiController
    {
        private readonly Config.Data.Manager.Interfaces.IFindPrinterManager _manager;
        private readonly IAutoAddService _autoAddService;

        /// <summary>
        /// Together with defaultCount, the default request returns the first page of up to 40
        /// printers.
        /// </summary>
        private const int defaultIndex = 0;
        private const int defaultCount = 40;

        public FindPrinterController(Config.Data.Manager.Interfaces.IFindPrinterManager findPrinter, IAutoAddService autoAddService, IHost host, ISettings settings, ILogService logService)
         : base(host, settings, logService)
        {
            _manager = findPrinter;
            _autoAddService = autoAddService;
        }


        [HttpGet]
        public DiscoverConfig GET(string search = null, int index = defaultIndex, int count = defaultCount, string sortBy = "Name", bool ascend = true, bool showHidden = false, bool forceBroadCast = false)
        {
            // The same PrinterLock guards the publish task in MupController, so building a listing
            // and publishing printers never run at the same time.
            lock (Config.Data.Backend.DalroTo.PrinterBackend.PrinterLock)
            {
                DiscoverConfig discoverConfig;
                if (forceBroadCast)
                {
                    // A forced broadcast asks the manager to discover printers again instead of
                    // returning the stored data.
                    discoverConfig = _manager.PrinterBroadCast();
                }
                else
                {
                    discoverConfig = _manager.GetData();
                }

                var filter = new DiscoverFilter
                {
                    Search = search,
                    Count = count,
                    Index = index,
                    SortBy = sortBy,
                    Ascend = ascend,
                    ShowHidden = showHidden,
                    ForceBroadCast = forceBroadCast,
                };

                // The filter is attached to the returned object so the client sees which
                // parameters produced this page; this path does not save it through the manager.
                discoverConfig.Filter = filter;

                // When discovery is inactive, the caller gets an empty list and HiddenCount keeps
                // whatever the manager returned.
                if (!discoverConfig.IsActive)
                {
                    discoverConfig.Printers = new List<DiscoveredPrinter>();
                }
                else
                {
                    // HiddenCount is taken before hidden printers are excluded and before paging,
                    // so it counts every hidden printer. For example, 3 hidden out of 50 reports 3
                    // even when ShowHidden is false.
                    discoverConfig.HiddenCount = discoverConfig.Printers.Count(p => p.Hide);
                    // The order matters: exclude hidden, search, sort, then page. Index and Count
                    // therefore apply to the filtered, sorted list. For example, index 0 and count
                    // 40 over 100 matches gives the first 40 after sorting.
                    discoverConfig.Printers = discoverConfig.Printers
                    .ToList()
                    .ExcludeHidden(!discoverConfig.Filter.ShowHidden)
                    .Search(discoverConfig.Filter.Search)
                    .Sort(discoverConfig.Filter)
                    .Paging(discoverConfig.Filter)
                    .ToList();
                }
                return discoverConfig;
            }
        }

        [HttpGet]
        public DiscoverConfig GetSettings()
        {
            // Returns the stored configuration as is, with no filtering or paging.
            return _manager.GetData();
        }

        [HttpPost, ValidateModel]
        public DiscoverConfig POST([FromBody] DiscoverConfig parameter)
        {
            // The posted filter is saved first and then used for the filtering below, so the
            // response already reflects the new settings.
            var config = SaveFilterAndGetConfig(parameter);
            config.Printers = config.Printers
                .ExcludeHidden(!config.Filter.ShowHidden)
                .Search(config.Filter.Search)
                .Sort(config.Filter)
                .Paging(config.Filter)
                .ToList();

            return config;
        }


        [HttpPost, ValidateModel]
        public void UpdateSingle([FromBody] DiscoveredPrinter input)
        {
            _manager.Action(action =>
            {
                UpdatePrinter(new DiscoveredPrinter[] { input }, action);
            }, false);

            // Starts the service only when discovery and automatic adding are both active.
            _autoAddService.StartIfActive();
        }

        [HttpPost, ValidateModel]
        public void Update([FromBody] DiscoveredPrinter[] input)
        {
            var config = _manager.Action(action =>
            {
                UpdatePrinter(input, action);
            }, false);

            // The auto-add service runs only when both discovery and its own settings are active;
            // otherwise it is stopped.
            if (!config.IsActive || !config.AutoAddServiceSettings.IsActive)
            {
                _autoAddService.Stop();
            }
            else
            {
                _autoAddService.Start();
            }
        }

        /// <summary>
        /// Merges incoming printers into the stored list by IP. An unknown IP is appended. A known
        /// IP only takes the incoming Hide flag, and no other field is copied.
        /// </summary>
        private void UpdatePrinter(DiscoveredPrinter[] foundPrinters, BriteLio.Config.Data.Manager.Interfaces.IDataManagerAction<DiscoverConfig> action)
        {
            List<DiscoveredPrinter> current = action?.Data?.Printers?.ToList();

            // With no stored printers, nothing is merged at all, so new printers in the input are
            // dropped too.
            if (current == null || !current.Any())
            {
                return;
            }

            if (foundPrinters == null || !foundPrinters.Any())
            {
                return;
            }

            foreach (var printer in foundPrinters)
            {
                // current is a snapshot taken before the loop, so two input entries with the same
                // new IP are both appended. Every stored entry sharing an IP receives the flag.
                var exists = current.Where(p => p.IP.Equals(printer.IP));

                if (!exists.Any())
                {
                    action.Data.Printers = action.Data.Printers.Concat(new DiscoveredPrinter[] { printer }).ToList();
                }
                else
                {
                    foreach (var item in exists)
                    {
                        item.Hide = printer.Hide;
                    }
                }
            }
        }


        /// <summary>
        /// Copies only IsActive, Filter and AutoAddServiceSettings into the stored data; the stored
        /// printer list is left unchanged.
        /// </summary>
        public DiscoverConfig SaveFilterAndGetConfig(DiscoverConfig input)
        {
            var config = _manager.Action(action =>
            {
                action.Data.IsActive = input.IsActive;
                action.Data.Filter = input.Filter;
                action.Data.AutoAddServiceSettings = input.AutoAddServiceSettings;
            }, false);

            if (!config.IsActive || !config.AutoAddServiceSettings.IsActive)
            {
                _autoAddService.Stop();
            }
            else
            {
                _autoAddService.Start();
            }

            return config;
        }
    }
}
