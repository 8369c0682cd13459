namespace BriteLio.Config.Data.Manager.Interfaces;

public interface IUsbPortMigration
{
    /// <summary>Rewrites old USB port entries of the printer configuration; returns how many.</summary>
    int Migrate();
}
