/*
 * Implements the member-less IExternPPRestartBackend interface, adding no members itself.
 */
namespace BriteLio.Config.Data.Backend.PersonalPrinting.Service;

public class ExternTphubppRestartBackend : IExternPPRestartBackend
{
}
