/*
 * Declares an interface with no members; ExternStratoBackend implements it.
 */
namespace BriteLio.Config.Data.Backend.Strato;

public interface IExternStratoBackend
{
}
