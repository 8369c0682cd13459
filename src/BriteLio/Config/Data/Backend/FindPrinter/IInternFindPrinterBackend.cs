/*
 * Load-and-save backend for the stored DiscoverConfig model; it adds no members.
 */
using BriteLio.Transport.Models.DiscoverPrinter;

namespace BriteLio.Config.Data.Backend.FindPrinter;

public interface IInternFindPrinterBackend : IInternalDataBackend<DiscoverConfig>
{
}
