namespace BriteLio.Config.Data.Manager.Interfaces;

/// <summary>Registered for the personal printing service's configuration; no job uses it yet.</summary>
public interface IPersonalPrintingManager
{
}
