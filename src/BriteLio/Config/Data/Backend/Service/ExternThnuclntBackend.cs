/*
 * Implements the member-less IExternThnuclntBackend interface, adding no members itself.
 */
namespace BriteLio.Config.Data.Backend.Service;

public class ExternThnuclntBackend : IExternThnuclntBackend
{
}
