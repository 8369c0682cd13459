namespace BriteLio.Config.Data.Backend.PersonalPrinting.Service;

/// <summary>Registered for the device's personal printing service; no job uses it yet.</summary>
public interface IExternPPServiceBackend
{
}
