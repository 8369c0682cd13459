/*
 * Narrows IInternalDataBackend to ServiceConfig, adding no members of its own.
 */
using BriteLio.Transport.Models.Service;

namespace BriteLio.Config.Data.Backend.Service;

public interface IInternServiceDataBackend : IInternalDataBackend<ServiceConfig>
{
}
