/*
 * Implements the member-less IExternStratoBackend interface, adding no members itself.
 */
namespace BriteLio.Config.Data.Backend.Strato;

public class ExternStratoBackend : IExternStratoBackend
{
}
