namespace BriteLio.Config.Data.Backend.ezeep;

/// <summary>
/// Registered for the ezeep area; the connector has no device-side part to apply.
/// </summary>
public interface IExternalEzeepBackend
{
}
