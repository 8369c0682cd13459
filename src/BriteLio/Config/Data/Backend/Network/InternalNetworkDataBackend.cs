/*
 * Binds JsonInternBackend to NetworkConfig under the file name network.json; loading and saving
 * are inherited.
 */
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Backend.Network;

public class InternalNetworkDataBackend : JsonInternBackend<NetworkConfig>, IInternalNetworkDataBackend
{
    public InternalNetworkDataBackend(ISettings settings) : base(settings, "network.json")
    {
    }
}
