using System.Globalization;
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.PersonalPrinting;

namespace BriteLio.Config.Data.Backend.PersonalPrinting;

/// <summary>
/// Reads and writes the personal printing service's activity file: one line per event,
/// "time (ISO 8601) TAB reader TAB message". Lines of another form are skipped; no file means
/// no activity yet.
/// </summary>
public class ExternPpActivityBackend : IExternPpActivityBackend
{
    private readonly IHost _host;
    private readonly string _path;

    public ExternPpActivityBackend(IHost host, ISettings settings)
    {
        _host = host;
        _path = settings.PersonalPrintingActivityFilePath;
    }

    public PPActivity LoadData()
    {
        if (string.IsNullOrEmpty(_path) || !_host.FileSystem.FileExists(_path))
            return new PPActivity();
        var entries = new List<PPActivityEntry>();
        foreach (var line in _host.FileSystem.ReadAllText(_path).Split('\n'))
        {
            var fields = line.TrimEnd('\r').Split('\t', 3);
            if (fields.Length == 3 && DateTime.TryParse(fields[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var time))
                entries.Add(new PPActivityEntry { Time = time, Reader = fields[1], Message = fields[2] });
        }
        return new PPActivity { Entries = entries.ToArray() };
    }

    public void SaveData(PPActivity data)
    {
        var lines = (data.Entries ?? new PPActivityEntry[0])
            .Select(e => $"{e.Time.ToString("o", CultureInfo.InvariantCulture)}\t{e.Reader}\t{e.Message}\n");
        _host.FileSystem.WriteAllText(_path, string.Concat(lines));
    }
}
