/*
 * Reads and rewrites the log file at settings.LogFilePath through the host's file system, as an
 * array of lines.
 */
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Backend.Logs;

public class ExternLogLinesDataBackend : IExternLogLinesBackend
{
    private readonly IHost _host;
    private readonly string _path;

    public ExternLogLinesDataBackend(IHost host, ISettings settings)
    {
        _host = host;
        _path = settings.LogFilePath;
    }

    public LogLines LoadData()
    {
        // A null read is treated as an empty file, which gives no lines.
        var text = _host.FileSystem.ReadAllText(_path) ?? "";
        // Splitting on '\n' and trimming each trailing '\r' reads both line endings, and a final
        // newline leaves no empty entry; "a\nb\r\n" gives ["a", "b"].
        return new LogLines { Lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.TrimEnd('\r')).ToArray() };
    }

    public LogLines LoadTail(int lines)
    {
        return new LogLines { Lines = LoadData().Lines.TakeLast(lines).ToArray() };
    }

    public void SaveData(LogLines data)
    {
        // Each line gets the platform newline appended, so the file ends with one.
        _host.FileSystem.WriteAllText(_path, string.Concat(data.Lines.Select(line => line + Environment.NewLine)));
    }
}
