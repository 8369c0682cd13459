/*
 * Binds JsonInternBackend to WlanConfig under the file name wlan.json; loading and saving are
 * inherited.
 */
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Backend.Network;

public class InternalWlanBackend : JsonInternBackend<WlanConfig>, IInternalWlanBackend
{
    public InternalWlanBackend(ISettings settings) : base(settings, "wlan.json")
    {
    }
}
