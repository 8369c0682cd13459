/*
 * Implements the member-less IExternPcscdBackend interface, adding no members itself.
 */
namespace BriteLio.Config.Data.Backend.PersonalPrinting.CardReader;

public class ExternPcscdBackend : IExternPcscdBackend
{
}
