namespace BriteLio.Config.Data.Backend.PersonalPrinting.CardReader;

/// <summary>Registered for the device's PC/SC daemon (pcscd); no job uses it yet.</summary>
public interface IExternPcscdBackend
{
}
