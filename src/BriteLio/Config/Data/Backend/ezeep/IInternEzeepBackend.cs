namespace BriteLio.Config.Data.Backend.ezeep;

/// <summary>
/// Registered for the ezeep area; the ezeep settings themselves are kept in ServiceConfig.
/// </summary>
public interface IInternEzeepBackend
{
}
