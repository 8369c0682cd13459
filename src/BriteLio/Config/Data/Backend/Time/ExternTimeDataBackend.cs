/*
 * Implements the member-less IExternTimeDataBackend interface, adding no members itself.
 */
namespace BriteLio.Config.Data.Backend.Time;

public class ExternTimeDataBackend : IExternTimeDataBackend
{
}
