/*
 * Implements the member-less IInternStratoBackend interface, adding no members itself.
 */
namespace BriteLio.Config.Data.Backend.Strato;

public class InternStratoBackend : IInternStratoBackend
{
}
