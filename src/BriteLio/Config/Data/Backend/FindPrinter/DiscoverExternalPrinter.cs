using System.Text.RegularExpressions;
using BriteLio.Common.Hosting;
using BriteLio.Transport.Models.DiscoverPrinter;
using BriteLio.Transport.Models.Printing;

namespace BriteLio.Config.Data.Backend.FindPrinter;

/// <summary>
/// Asks the device's mDNS daemon (avahi-browse) for the printers announced on the network.
/// </summary>
public class DiscoverExternalPrinter : IFindExternalPrinter
{
    /// <summary>Printer service types, best first: one printer announces several.</summary>
    private static readonly Dictionary<string, BackendType> ServiceTypes = new()
    {
        ["_ipp._tcp"] = BackendType.Ipp,
        ["_ipps._tcp"] = BackendType.Ipp,
        ["_pdl-datastream._tcp"] = BackendType.Socket,
        ["_printer._tcp"] = BackendType.NetworkUnix,
    };

    private static readonly Regex Escape = new Regex(@"\\(\d{3}|.)");
    private static readonly Regex TxtEntry = new Regex("\"([^\"=]*)=([^\"]*)\"");

    private readonly IShell _shell;

    public DiscoverExternalPrinter(IShell shell)
    {
        _shell = shell;
    }

    public DiscoverConfig LoadData()
    {
        var result = _shell.Run("avahi-browse --all --resolve --parsable --terminate");
        var services = new List<(int Rank, DiscoveredPrinter Printer)>();
        foreach (var line in (result.Output ?? string.Empty).Split('\n'))
        {
            // =;interface;protocol;name;type;domain;host;address;port;txt
            var fields = line.Split(';');
            if (fields.Length < 10 || fields[0] != "=" || fields[2] != "IPv4" || !ServiceTypes.TryGetValue(fields[4], out var backend))
                continue;
            var txt = TxtEntry.Matches(fields[9]).GroupBy(m => m.Groups[1].Value.ToLowerInvariant())
                .ToDictionary(g => g.Key, g => g.First().Groups[2].Value);
            services.Add((ServiceTypes.Keys.ToList().IndexOf(fields[4]), new DiscoveredPrinter
            {
                Name = Unescape(fields[3]),
                HostName = fields[6],
                IP = fields[7],
                Backend = backend,
                Model = txt.GetValueOrDefault("ty"),
                PnpId = txt.ContainsKey("usb_mfg") || txt.ContainsKey("usb_mdl")
                    ? $"MFG:{txt.GetValueOrDefault("usb_mfg")};MDL:{txt.GetValueOrDefault("usb_mdl")};"
                    : null,
            }));
        }

        return new DiscoverConfig
        {
            Printers = services.GroupBy(s => s.Printer.IP)
                .Select(g => g.OrderBy(s => s.Rank).First().Printer)
                .ToList(),
        };
    }

    private static string Unescape(string value)
    {
        return Escape.Replace(value, m => m.Groups[1].Value.Length == 3
            ? ((char)int.Parse(m.Groups[1].Value)).ToString()
            : m.Groups[1].Value);
    }
}
