/*
 * Binds JsonInternBackend to TimeConfig under the file name time.json; loading and saving are
 * inherited.
 */
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.Time;

namespace BriteLio.Config.Data.Backend.Time;

public class InternTimeDataBackend : JsonInternBackend<TimeConfig>, IInternTimeDataBackend
{
    public InternTimeDataBackend(ISettings settings) : base(settings, "time.json") { }
}
