/*
 * Binds JsonInternBackend to ServiceConfig under the file name service.json; loading and saving
 * are inherited.
 */
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Service;

namespace BriteLio.Config.Data.Backend.Service;

public class InternServiceDataBackend : JsonInternBackend<ServiceConfig>, IInternServiceDataBackend
{
    public InternServiceDataBackend(ISettings settings) : base(settings, "service.json")
    {
    }
}
