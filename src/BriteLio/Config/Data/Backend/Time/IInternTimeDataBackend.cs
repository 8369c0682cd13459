/*
 * Narrows IInternalDataBackend to TimeConfig, adding no members of its own.
 */
using BriteLio.Transport.Models.Time;

namespace BriteLio.Config.Data.Backend.Time;

public interface IInternTimeDataBackend : IInternalDataBackend<TimeConfig>
{
}
