/*
 * Types IDataManager for the personal printing request model and adds no members.
 */
using BriteLio.Transport.Models.PersonalPrinting.RequestModel;

namespace BriteLio.Config.Data.Manager.Interfaces;

public interface IPersonalPrintingMappingManager : IDataManager<PPRequestModel>
{
}
