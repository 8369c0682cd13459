/*
 * Types IDataManager for the personal printing activity model and adds no members.
 */
using BriteLio.Transport.Models.PersonalPrinting;

namespace BriteLio.Config.Data.Manager.Interfaces;

public interface IPPActivityManager : IDataManager<PPActivity>
{
}
