namespace BriteLio.Config.Data.Backend.DalroTo;

/// <summary>
/// The DalroTo ports are stored as part of the service configuration (ServiceConfig.DalroToConfig).
/// </summary>
public interface IInternDalroToBackend
{
}
