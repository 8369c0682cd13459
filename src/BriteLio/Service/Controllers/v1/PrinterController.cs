/*
 * Exposes the printer configuration over HTTP: reads return the stored PrinterConfig, single
 * printers or the connected USB printers, and writes change the stored printer list. Every
 * endpoint except GetNewCount runs under the shared PrinterBackend.PrinterLock, so reads and
 * writes here are serialized with each other and with any other code taking that lock. Each write
 * builds the new printer list inside the callback passed to _serviceManager.Action, checks it with
 * TryValidateModel and only then assigns it; a false result from Action is answered with
 * BadRequest carrying ModelState. Adding printers also clears the Hide flag on matching entries
 * held by the find-printer manager.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Config.Data.Backend.FindPrinter;
using BriteLio.Config.Data.Commands.Printer;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Data.Backend.Mup;
using BriteLio.Config.Hosting;
using BriteLio.Config.Data.Backend.DalroTo;
using BriteLio.Common.Logging;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Models.DiscoverPrinter;
using BriteLio.Transport.Models.Printing;

#pragma warning disable 1591

#endregion

namespace BriteLio.Service.Controllers.v1
{
    /// <summary>
    ///     Zugriff auf Druckerkonfiguration
    /// </summary>
    public class PrinterController : BaseApiController
    {
        private readonly IUsbPrinterManager _usbPrinterManager;
        private readonly IFindPrinterManager _findPrinterManager;
        /// <summary>
        /// Assigned from the constructor's discoverExternalPrinter parameter; its
        /// LoadData().Printers is the network list passed to AddPnpId in SetConfig and SetPrinter.
        /// </summary>
        private readonly IFindExternalPrinter _findPrinterBackend;
        private readonly IMupDriverBackend _mupDriverBackend;

        private readonly IServiceDataManager _serviceManager;
        private readonly ILogHandler _logHandler;

        public PrinterController(
            IServiceDataManager serviceManager,
            IUsbPrinterManager usbPrinterManager,
            IFindPrinterManager findPrinterManager,
            IFindExternalPrinter discoverExternalPrinter,
            IMupDriverBackend mupDriverBackend,
            IHost host,
            ISettings settings,
            ILogService logService) : base(host, settings, logService)
        {
            _serviceManager = serviceManager;
            _usbPrinterManager = usbPrinterManager;
            _findPrinterManager = findPrinterManager;
            _findPrinterBackend = discoverExternalPrinter;
            _mupDriverBackend = mupDriverBackend;
            // The handler is obtained for this controller type and instance; every failed
            // validation below logs ModelState through it.
            _logHandler = logService.GetHandler<PrinterController>(this);
        }



        /// <summary>
        ///     Abfragen der Druckerkonfiguration
        ///     GET: http://localhost/BriteLio/api/v1/Printer/GetConfig
        /// </summary>
        /// <returns>BriteLio.Transport.PrinterConfig</returns>
        [HttpGet]
        [ValidateModel]
        public ActionResult<PrinterConfig> GetConfig()
        {
            lock (PrinterBackend.PrinterLock)
            {
                // Returns the config as held by the service manager, with no copying or filtering.
                return Ok(_serviceManager.GetData().PrinterConfig);
            }
        }

        /// <summary>
        ///     Abfragen der Client USB Drucker Konfiguration
        ///     GET: http://localhost/BriteLio/api/v1/Printer/GetConnectedUsbPrinters
        /// </summary>
        /// <returns>BriteLio.Transport.ConnectedUsbPrinters</returns>
        [HttpGet]
        [ValidateModel]
        public ActionResult<ConnectedUsbPrinters> GetConnectedUsbPrinters()
        {
            lock (PrinterBackend.PrinterLock)
            {
                // The USB printer data comes from the USB printer manager, not from the stored
                // printer config.
                return Ok(_usbPrinterManager.GetData());
            }
        }

        /// <summary>
        ///     Abfragen eines Druckers anhand des Index
        ///     GET: http://localhost/BriteLio/api/v1/Printer/GetIndexedPrinter?prnUIdx={prnUIdx}
        /// </summary>
        /// <returns>BriteLio.Transport.Printer</returns>
        [HttpGet]
        [ValidateModel]
        public ActionResult<Printer> GetIndexedPrinter([FromQuery(Name = "prnUIdx")] int prnUIdx)
        {
            lock (PrinterBackend.PrinterLock)
            {
                // Matches on PrnUIdx; with duplicate indices the first stored printer wins, and an
                // unknown index gives FirstOrDefault's default instead of a NotFound result.
                return Ok(_serviceManager.GetData().PrinterConfig.Printers.FirstOrDefault(p => p.PrnUIdx == prnUIdx));
            }
        }

        /// <summary>
        ///     Bestimmte Druckerkonfiguration setzen
        ///     POST: http://localhost/BriteLio/api/v1/Printer/SetConfig
        ///     BODY: BriteLio.Transport.PrinterConfig
        /// </summary>
        [HttpPost]
        [ValidateModel]
        public ActionResult SetConfig([FromBody] PrinterConfig data)
        {
            lock (PrinterBackend.PrinterLock)
            {
                // Both discovery lists are read before the service manager's Action runs, but
                // still inside the printer lock.
                var mDnsPrinter = _findPrinterBackend.LoadData().Printers;

                var usbPrinter = _usbPrinterManager.GetData().Printers;

                if (!_serviceManager.Action(action =>
                {
                    // The incoming list first passes through AddPnpId with the discovered network
                    // and USB lists, then through AddCupsDriver with the driver backend; the
                    // enriched result replaces data.Printers before validation, so the validated
                    // object is the one that gets stored.
                    data.Printers = PrinterSaveCommandHelper.AddCupsDriver(
                        PrinterSaveCommandHelper.AddPnpId(
                        data.Printers,
                        mDnsPrinter,
                        usbPrinter),
                        _mupDriverBackend)
                         .ToList();

                    // Validation runs after the enrichment, so ModelState errors can come from
                    // values added by the helpers as well as from the request body.
                    if (!TryValidateModel(data))
                    {
                        _logHandler.Error(ModelState);
                        return false;
                    }

                    // The whole PrinterConfig is replaced, so stored printers missing from the
                    // request are no longer in the config afterwards.
                    action.Data.PrinterConfig = data;
                    return true;
                }, false))
                    return BadRequest(ModelState);

                return Ok();
            }
        }

        /// <summary>
        ///     Abfragen eines Druckers anhand des physikalischen Namens
        ///     GET: http://localhost/BriteLio/api/v1/Printer/GetNamedPrinter?prnName={prnName}
        /// </summary>
        /// <returns>BriteLio.Transport.Printer</returns>
        [HttpGet]
        [ValidateModel]
        public ActionResult<Printer> GetNamedPrinter([FromQuery] string prnName)
        {
            lock (PrinterBackend.PrinterLock)
            {
                // Exact, case-sensitive string match on PrnName; with no match the default value
                // is returned, as in GetIndexedPrinter.
                return Ok(_serviceManager.GetData().PrinterConfig.Printers.FirstOrDefault(p => p.PrnName == prnName));
            }
        }        

        /// <summary>
        ///     Einen bestimmten Drucker setzen
        ///     POST: http://localhost/BriteLio/api/v1/Printer/SetPrinter
        ///     BODY: BriteLio.Transport.Printer
        /// </summary>
        [HttpPost]
        [ValidateModel]
        public ActionResult SetPrinter([FromBody] Printer data)
        {
            lock (PrinterBackend.PrinterLock)
            {
                if (!_serviceManager.Action(action =>
                {
                    // Unlike SetConfig, the discovery lists are read inside the Action callback.
                    var mDnsPrinter = _findPrinterBackend.LoadData().Printers;
                    var usbPrinter = _usbPrinterManager.GetData().Printers;

                    // The single printer is wrapped in a one-element list so it goes through the
                    // same AddPnpId and AddCupsDriver steps as a full config.
                    var modified =
                        PrinterSaveCommandHelper.AddCupsDriver(
                        PrinterSaveCommandHelper
                            .AddPnpId(
                                new List<Printer> { data },
                                mDnsPrinter,
                                usbPrinter),
                        _mupDriverBackend)
                        .ToList();

                    // Replaces by PrnUIdx: with stored indices 1, 2, 3 and data index 2, the
                    // result is 1, 3 followed by the modified 2 at the end; an index not yet
                    // stored is simply appended as a new printer.
                    var allPrinters = action.Data.PrinterConfig.Printers
                        .Where(x => data.PrnUIdx != x.PrnUIdx)
                        .Concat(modified);

                    if (!TryValidateModel(allPrinters))
                    {
                        _logHandler.Error(ModelState);
                        return false;
                    }

                    action.Data.PrinterConfig.Printers = allPrinters;
                    return true;
                }, false))
                {
                    return BadRequest(ModelState);
                }

                return Ok();
            }
        }

        /// <summary>
        ///     Add new Printers which are already there
        ///     POST: http://localhost/BriteLio/api/v1/Printer/AddPrinters
        ///     BODY: BriteLio.Transport.AddPrinter[]
        /// </summary>
        [HttpPost]
        [ValidateModel]
        public ActionResult AddPrinters([FromBody] AddPrinter[] printers)
        {
            lock (PrinterBackend.PrinterLock)
            {
                if (!_serviceManager.Action(action =>
                {
                    // AddPrinters receives the current config together with both managers and the
                    // driver backend and returns the complete new printer list, which then
                    // replaces the stored one.
                    var allPrinters = PrinterSaveCommandHelper.AddPrinters(
                        printers
                        .ToList(),
                        action.Data.PrinterConfig,
                        _findPrinterManager,
                        _usbPrinterManager,
                        _mupDriverBackend).ToList();

                    if (!TryValidateModel(allPrinters))
                    {
                        _logHandler.Error(ModelState);
                        return false;
                    }

                    // The list is stored before UnhidePrinters runs, and that step is only reached
                    // when validation passed.
                    action.Data.PrinterConfig.Printers = allPrinters;

                    // Called from inside the service manager's Action callback, so the
                    // find-printer manager's Action runs nested within it.
                    UnhidePrinters(printers);

                    return true;
                }, false))
                {
                    return BadRequest(ModelState);
                }

                return Ok();
            }
        }

        /// <summary>
        ///     Reset New Flag
        ///     POST: http://localhost/BriteLio/api/v1/Printer/ResetNew
        ///     BODY: List{BriteLio.Transport.Printer}
        /// </summary>
        [HttpPost]
        [ValidateModel]
        public ActionResult ResetNew([FromBody] List<Printer> printers)
        {
            lock (PrinterBackend.PrinterLock)
            {
                if (!_serviceManager.Action(action =>
                {
                    // Builds the new list from the stored printers and sets each New flag as it
                    // goes; printers not stored are ignored.
                    var allPrinters = action.Data.PrinterConfig.Printers.Select(p =>
                    {
                        var found = printers.Where(pnt => pnt.PrnUIdx == p.PrnUIdx);
                        // The flag can only be cleared, never set: a printer with New true that
                        // appears in the request becomes false, one not in the request keeps its
                        // value, and a printer already false stays false.
                        p.New = !found.Any() && p.New;

                        return p;
                    }).ToList();

                    // The list is wrapped in a fresh PrinterConfig so validation runs against the
                    // config model.
                    if (!TryValidateModel(new PrinterConfig { Printers = allPrinters }))
                    {
                        _logHandler.Error(ModelState);
                        return false;
                    }

                    action.Data.PrinterConfig.Printers = allPrinters;
                    return true;
                }, false))
                    return BadRequest(ModelState);

                return Ok();
            }
        }

        /// <summary>
        ///     Anlegen eines existierenden Druckers
        ///     POST: http://localhost/BriteLio/api/v1/Printer/AddPrinter
        ///     BODY: BriteLio.Transport.AddPrinter
        /// </summary>
        [HttpPost]
        [ValidateModel]
        public ActionResult AddPrinter([FromBody] AddPrinter printer)
        {
            lock (PrinterBackend.PrinterLock)
            {
                if (!_serviceManager.Action(action =>
                {
                    // Same path as AddPrinters with a one-element list; the merged result is
                    // checked inside a new PrinterConfig.
                    var allPrinters = PrinterSaveCommandHelper.AddPrinters(
                        new List<AddPrinter> { printer },
                       action.Data.PrinterConfig,
                        _findPrinterManager,
                        _usbPrinterManager,
                        _mupDriverBackend).ToList();

                        if (!TryValidateModel(new PrinterConfig { Printers = allPrinters }))
                        {
                            _logHandler.Error(ModelState);
                            return false;
                        }

                        action.Data.PrinterConfig.Printers = allPrinters;

                        // The AddPrinter instance is passed in a Printer array, so the same unhide
                        // step works for a single printer.
                        UnhidePrinters(new Printer[] { printer });

                        return true;

                }, false))
                    return BadRequest(ModelState);

                return Ok();
            }
        }

        /// <summary>
        ///     Anlegen einer ExtPrinter Struktur
        ///     POST: http://localhost/BriteLio/api/v1/Printer/AddPrinterList
        ///     BODY: List{BriteLio.Transport.DiscoveredPrinter}
        /// </summary>
        [HttpPost]
        [ValidateModel]
        public ActionResult AddPrinterList([FromBody] List<DiscoveredPrinter> toBeAdded)
        {
            lock (PrinterBackend.PrinterLock)
            {                
                if (!_serviceManager.Action(action =>
                {
                    // Each discovered printer is turned into an AddPrinter by ToAddPrinter with
                    // both flags false, and the array is then reused both for merging and for
                    // unhiding.
                    var list = (from p in toBeAdded select PrinterSaveCommandHelper.ToAddPrinter(p, false, false)).ToArray();

                    var allPrinters = PrinterSaveCommandHelper.AddPrinters(
                        list,
                       action.Data.PrinterConfig,
                        _findPrinterManager,
                        _usbPrinterManager,
                        _mupDriverBackend).ToList();

                    if (!TryValidateModel(new PrinterConfig { Printers = allPrinters }))
                    {
                        _logHandler.Error(ModelState);
                        return false;
                    }

                    action.Data.PrinterConfig.Printers = allPrinters;
                    // The converted AddPrinter array is passed where Printer[] is expected, so the
                    // discovery entries for these printers lose their Hide flag.
                    UnhidePrinters(list);

                    return true;

                }, false))
                    return BadRequest(ModelState);

                return Ok();
            }
        }        

        /// <summary>
        ///     Einen bestimmten Drucker über SNMP setzen
        ///     POST: http://localhost/BriteLio/api/v1/Printer/SetPrinterSnmp
        ///     BODY: BriteLio.Transport.CompositSetPrinter
        /// </summary>
        [HttpPost]
        [ValidateModel]
        public ActionResult SetPrinterSnmp([FromBody] CompositSetPrinter printer)
        {
            lock (PrinterBackend.PrinterLock)
            {
                if (!_serviceManager.Action(action =>
                {
                    // UpdatePrinter works on the result of Clone and returns the config to store;
                    // the stored config is only replaced by newConfig once validation has passed.
                    var newConfig = PrinterSaveCommandHelper.UpdatePrinter((PrinterConfig)action.Data.PrinterConfig.Clone(), printer);

                    if (!TryValidateModel(newConfig))
                    {
                        _logHandler.Error(ModelState);
                        return false;
                    }

                    // Replaces the whole PrinterConfig object rather than just its printer list.
                    action.Data.PrinterConfig = newConfig;
                    return true;
                }, false))

                    return BadRequest(ModelState);

                return Ok();
            }
        }

        /// <summary>
        ///     Abfragen der Anzahl neuer/geänderter Drucker
        ///     GET: http://localhost/BriteLio/api/v1/Printer/GetNewCount
        /// </summary>
        /// <returns>Anzahl neuer/geänderter Drucker</returns>
        [HttpGet]
        public ActionResult<int> GetNewCount()
        {
            // Reads NewCount without the printer lock and without model validation, unlike every
            // other endpoint here.
            return Ok(_serviceManager.NewCount);
        }

        /// <summary>
        /// Clears Hide on every discovered printer whose IP equals the Address.Computer of one of
        /// the given printers; discovered entries with no match keep their flag.
        /// </summary>
        private void UnhidePrinters(Printer[] printers)
        {
            // Collected into a list so Contains can be checked for each discovered printer;
            // duplicate addresses in the input do no harm.
            var ips = (from p in printers select p.Address.Computer).ToList();

            // Changes go through the find-printer manager's Action callback, in the same way
            // printer config changes go through the service manager.
            _findPrinterManager.Action(a =>
            {
                foreach (var discoveredPrinter in a.Data.Printers)
                {
                    // Plain equality on the address strings, so a discovered IP and
                    // Address.Computer must match exactly for Hide to be cleared.
                    if (ips.Contains(discoveredPrinter.IP) )
                    {
                        discoveredPrinter.Hide = false;
                    }
                }
            }, false);
        }
    }
}
