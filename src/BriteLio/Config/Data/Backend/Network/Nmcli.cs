using BriteLio.Common.Hosting;

namespace BriteLio.Config.Data.Backend.Network;

/// <summary>
/// Runs the device's NetworkManager client with each argument quoted for the shell.
/// </summary>
public static class Nmcli
{
    public const string WiredConnection = "eth0";
    public const string WlanDevice = "wlan0";
    public const string AccessPointConnection = "Hotspot";

    public static ShellResult Run(IShell shell, params string[] args)
    {
        return shell.Run("nmcli " + string.Join(" ", args.Select(Shell.Quote)));
    }

    /// <summary>The fields of one line of terse (-t) output, ':' and '\' unescaped.</summary>
    public static List<string> Fields(string line)
    {
        var fields = new List<string> { "" };
        for (var i = 0; i < line.Length; i++)
        {
            if (line[i] == '\\' && i + 1 < line.Length)
                fields[^1] += line[++i];
            else if (line[i] == ':')
                fields.Add("");
            else
                fields[^1] += line[i];
        }
        return fields;
    }
}
