/*
 * Implements IExternalInterfacesDataBackend; neither the class nor the interface declares members.
 */
namespace BriteLio.Config.Data.Backend.Network;

public class ExternalInterfacesDataBackend : IExternalInterfacesDataBackend
{
}
