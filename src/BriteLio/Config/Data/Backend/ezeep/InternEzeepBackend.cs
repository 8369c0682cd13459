/*
 * Implements the member-less IInternEzeepBackend interface, adding no members itself.
 */
namespace BriteLio.Config.Data.Backend.ezeep;

public class InternEzeepBackend : IInternEzeepBackend
{
}
