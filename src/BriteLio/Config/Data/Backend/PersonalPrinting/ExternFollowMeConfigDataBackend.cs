/*
 * Implements the member-less IExternPPConfigBackend interface, adding no members itself.
 */
namespace BriteLio.Config.Data.Backend.PersonalPrinting;

public class ExternFollowMeConfigDataBackend : IExternPPConfigBackend
{
}
