/*
 * Implements the member-less IExternalEzeepBackend interface, adding no members itself.
 */
namespace BriteLio.Config.Data.Backend.ezeep;

public class ExternalEzeepBackend : IExternalEzeepBackend
{
}
