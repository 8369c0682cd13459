using BriteLio.Common;
using BriteLio.Common.Hosting;
using BriteLio.Transport.Models.Mup;

namespace BriteLio.Config.Data.Backend.Mup;

/// <summary>
/// Reads CUPS through its command line tools (lpinfo, lpstat).
/// </summary>
public class CupsBackend : ICupsBackend
{
    private readonly IShell _shell;

    public CupsBackend(IShell shell)
    {
        _shell = shell;
    }

    public IEnumerable<MupDriverMapping> GetModels()
    {
        var models = new List<MupDriverMapping>();
        foreach (var line in Lines("lpinfo -l -m"))
        {
            var parts = line.Split('=', 2);
            var key = parts[0].Trim();
            var value = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            if (key == "Model:  name" || key == "Model: name")
                models.Add(new MupDriverMapping { Driver = value });
            else if (models.Count == 0)
                continue;
            else if (key == "make-and-model")
                models[^1].Model = value;
            else if (key == "device-id")
                models[^1].DeviceId = value;
        }

        foreach (var model in models)
            model.Vendor = PnpId.Get(model.DeviceId, "MFG") ?? model.Model?.Split(' ')[0];
        return models;
    }

    public List<string> GetPrinters()
    {
        return Lines("lpstat -e");
    }

    /// <summary>
    /// Job ids. No state: every job CUPS keeps; an IPP job state (3-9): the jobs of its group,
    /// not completed (3-6) or completed (7-9), as lpstat tells them apart.
    /// </summary>
    public List<string> GetJobs(int? state)
    {
        var which = state == null ? "all" : state >= 7 ? "completed" : "not-completed";
        return Lines($"lpstat -W {which} -o").Where(l => !char.IsWhiteSpace(l[0])).Select(l => l.Split(' ')[0]).ToList();
    }

    private List<string> Lines(string commandLine)
    {
        return _shell.Run(commandLine).Lines.ToList();
    }
}
