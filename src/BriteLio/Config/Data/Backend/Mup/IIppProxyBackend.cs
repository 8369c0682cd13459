namespace BriteLio.Config.Data.Backend.Mup;

/// <summary>
/// The device's IPP proxies: one service per published printer that fetches the printer's jobs
/// from the universal-print service and hands them to its local queue.
/// </summary>
public interface IIppProxyBackend
{
    /// <summary>Writes the printer's proxy service file and enables and starts the service.</summary>
    void Setup(string printerName, string printerUri);
    /// <summary>Starts the proxy service of every service file on the device.</summary>
    void StartAll();
}
