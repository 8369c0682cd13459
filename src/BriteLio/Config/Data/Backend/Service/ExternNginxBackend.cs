/*
 * Implements the member-less IExternNginxBackend interface, adding no members itself.
 */
namespace BriteLio.Config.Data.Backend.Service;

public class ExternNginxBackend : IExternNginxBackend
{
}
