namespace BriteLio.Config.Data.Backend.Mup;

/// <summary>
/// Registers printers with the universal-print service.
/// </summary>
public interface IMupPrinterRegisterBackend
{
    /// <summary>Registers the printer for the signed-in user; returns its address at the service.</summary>
    Task<string> Register(string userToken, string printerName, CancellationToken ct);
}
