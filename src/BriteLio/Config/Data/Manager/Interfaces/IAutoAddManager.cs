namespace BriteLio.Config.Data.Manager.Interfaces;

public interface IAutoAddManager
{
    /// <summary>True when discovery and automatic adding are both switched on.</summary>
    bool IsActive { get; }

    /// <summary>Runs discovery and adds the printers the settings accept; returns how many.</summary>
    int AddDiscoveredPrinters();
}
