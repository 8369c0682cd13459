/*
 * Narrows IInternalDataBackend to PPRequestModel, the personal printing mapping, adding no
 * members.
 */
using BriteLio.Transport.Models.PersonalPrinting.RequestModel;

namespace BriteLio.Config.Data.Backend.PersonalPrinting;

public interface IInternalPersonalPrintingBackend : IInternalDataBackend<PPRequestModel>
{
}
