/*
 * Takes a posted printer, turns its address into an IP address, and asks the SNMP monitoring
 * manager for that printer's data. The DNS lookup, the loopback check and the manager call happen
 * in that order, and the printer object is changed in place before the manager sees it. Only a
 * non-null manager result gives 200 OK. A Unix network backend, a blank address, a failed lookup,
 * a loopback address and any exception all give 204 No Content.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Manager;
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Printing;

namespace BriteLio.Service.Controllers.v1
{

    public class PrinterMonitoringController : BaseApiController
    {
        #region Instance Fields

        private readonly SnmpMonitoringManager _manager;

        #endregion
        #region Constructors and Destructors

        public PrinterMonitoringController(IHost host, SnmpMonitoringManager manager, ISettings settings, ILogService logService) : base(host, settings, logService)
        {
            _manager = manager;
        }

        #endregion

        [HttpPost]
        public async Task<IActionResult> SNMPGET(
            [FromBody]Printer printer, CancellationToken ct)
        {
            try
            {
                // A null printer makes the backend test false and the blank-address test true, so
                // the request ends here with No Content.
                if (printer?.Address.Backend == BackendType.NetworkUnix || string.IsNullOrWhiteSpace(printer?.Address?.Computer))
                {
                    return NoContent();
                }

                if (!IPAddress.TryParse(printer.Address.Computer, out var ipAddress))
                {
                    // Only names that don't parse as an IP literal reach DNS.
                    var hostEntry = await Dns.GetHostEntryAsync(printer.Address.Computer);
                    if (hostEntry.AddressList.Length == 0)
                    {
                        return NoContent();
                    }
                    // The first address in the resolver's list is used, and it may be IPv4 or
                    // IPv6.
                    ipAddress = hostEntry.AddressList[0];
                }

                // Both a literal loopback address and a name that resolves to one stop here.
                var isLocalhost = IPAddress.IsLoopback(ipAddress);

                if (isLocalhost)
                {
                    return NoContent();
                }
                // The address is overwritten with the resolved IP, so the manager always gets a
                // numeric address.
                printer.Address.Computer = ipAddress.ToString();

                var response = await _manager.RequestPrinter(printer);

                return response != null
                    ? (IActionResult) Ok(response)
                    : NoContent();
            }
            catch (Exception)
            {
                // Errors from DNS or the manager are swallowed and reported the same way as "no
                // data".
                return NoContent();
            }
        }
    } 
}
