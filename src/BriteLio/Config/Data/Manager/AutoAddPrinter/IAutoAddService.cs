namespace BriteLio.Config.Data.Manager.AutoAddPrinter;

/// <summary>
/// Adds discovered printers in the background while it runs.
/// </summary>
public interface IAutoAddService
{
    void Start();
    void Stop();
    /// <summary>Starts when discovery and automatic adding are switched on (the start-up step).</summary>
    void StartIfActive();
}
