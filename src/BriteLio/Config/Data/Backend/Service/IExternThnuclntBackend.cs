/*
 * Declares an interface with no members; ExternThnuclntBackend implements it.
 */
namespace BriteLio.Config.Data.Backend.Service;

public interface IExternThnuclntBackend
{
}
