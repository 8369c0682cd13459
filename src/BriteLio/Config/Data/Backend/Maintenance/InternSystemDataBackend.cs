/*
 * Keeps the system configuration as system.json in the data folder through the shared JSON
 * backend.
 */
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Backend.Maintenance;

public class InternSystemDataBackend : JsonInternBackend<SystemConfig>, IInternSystemDataBackend
{
    public InternSystemDataBackend(ISettings settings) : base(settings, "system.json") { }
}
