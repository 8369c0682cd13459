/*
 * Serves the personal printing request model through DataManagerBase, built on the internal
 * personal printing backend, and adds no members of its own.
 */
using BriteLio.Config.Data.Backend.PersonalPrinting;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.PersonalPrinting.RequestModel;

namespace BriteLio.Config.Data.Manager;

public class PersonalPrintingMappingManager : DataManagerBase<PPRequestModel>, IPersonalPrintingMappingManager
{
    public PersonalPrintingMappingManager(IInternalPersonalPrintingBackend internBackend) : base(internBackend)
    {
    }
}
