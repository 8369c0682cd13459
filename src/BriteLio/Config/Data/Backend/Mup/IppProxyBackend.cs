/*
 * Runs one systemd service per published printer; each service runs ippproxy between the printer's
 * local CUPS queue and its universal-print address. Setup writes the unit file, then reloads,
 * enables and restarts it. StartAll starts every unit that GetIppProxyServiceFiles returns.
 */
using System.Text.RegularExpressions;
using BriteLio.Config.Hosting;

namespace BriteLio.Config.Data.Backend.Mup;

public class IppProxyBackend : IIppProxyBackend
{
    private readonly IHost _host;
    private readonly ISettings _settings;
    private readonly IMupShellInteractor _mupShell;

    public IppProxyBackend(IHost host, ISettings settings, IMupShellInteractor mupShell)
    {
        _host = host;
        _settings = settings;
        _mupShell = mupShell;
    }

    public void Setup(string printerName, string printerUri)
    {
        // Characters other than letters, digits, '_', '.' and '-' become underscores; "Floor
        // 2/Laser" gives ippproxy-Floor_2_Laser.service.
        var unit = "ippproxy-" + Regex.Replace(printerName, "[^A-Za-z0-9_.-]", "_") + ".service";
        _host.FileSystem.WriteAllText(Path.Combine(_settings.IppProxyServicePath, unit),
            "[Unit]\n" +
            $"Description=IPP proxy of printer {printerName} for universal print\n" +
            "After=network-online.target cups.service\n\n" +
            "[Service]\n" +
            $"ExecStart=/usr/bin/ippproxy -d \"ipp://localhost/printers/{printerName}\" \"{printerUri}\"\n" +
            "Restart=always\n\n" +
            "[Install]\n" +
            "WantedBy=multi-user.target\n");
        // The reload must come before enable so systemd sees the new or changed file. Restart,
        // unlike start, also picks up a changed URI for a unit already running.
        Systemctl("daemon-reload");
        Systemctl($"enable {unit}");
        Systemctl($"restart {unit}");
    }

    public void StartAll()
    {
        foreach (var unit in _mupShell.GetIppProxyServiceFiles())
            Systemctl($"start {unit}");
    }

    private void Systemctl(string arguments)
    {
        if (!_host.Shell.Run("systemctl " + arguments).Success)
            throw new CommandException("MUP_IPP_PROXY_FAILED");
    }
}
