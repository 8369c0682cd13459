/*
 * Declares an interface with no members; ExternTimeDataBackend implements it.
 */
namespace BriteLio.Config.Data.Backend.Time;

public interface IExternTimeDataBackend
{
}
