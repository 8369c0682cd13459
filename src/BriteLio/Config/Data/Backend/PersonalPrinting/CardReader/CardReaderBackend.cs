using System.Text.RegularExpressions;
using BriteLio.Common.Logging;
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.PersonalPrinting;

namespace BriteLio.Config.Data.Backend.PersonalPrinting.CardReader;

/// <summary>
/// Lists the card readers the device's PC/SC daemon sees, through "pcsc_scan -r"
/// (one "N: name" line per reader, or "No reader found.").
/// </summary>
public class CardReaderBackend : ICardReaderBackend
{
    private static readonly Regex ReaderLine = new Regex(@"^\d+: (.+)$", RegexOptions.Multiline);
    private readonly IHost _host;
    private readonly ILogHandler _log;

    public CardReaderBackend(IHost host, ILogService logService)
    {
        _host = host;
        _log = logService.GetHandler(this);
    }

    public PPReader[] GetUsbCardReaders()
    {
        var result = _host.Shell.Run("pcsc_scan -r");
        if (!result.Success)
        {
            // Without the PC/SC daemon no reader is usable.
            _log.Warning($"pcsc_scan failed ({result.ExitCode}): {result.Error}");
            return new PPReader[0];
        }
        return ReaderLine.Matches(result.Output ?? string.Empty)
            .Select(match => new PPReader { Name = match.Groups[1].Value.TrimEnd('\r') })
            .ToArray();
    }
}
