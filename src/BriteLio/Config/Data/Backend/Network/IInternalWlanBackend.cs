/*
 * Load-and-save backend for the stored WlanConfig model; it adds no members.
 */
using BriteLio.Transport.Models.Network;

namespace BriteLio.Config.Data.Backend.Network;

public interface IInternalWlanBackend : IInternalDataBackend<WlanConfig>
{
}
