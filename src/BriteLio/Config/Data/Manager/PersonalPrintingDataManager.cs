/*
 * An empty class that satisfies IPersonalPrintingManager, which declares no members.
 */
using BriteLio.Config.Data.Manager.Interfaces;

namespace BriteLio.Config.Data.Manager;

public class PersonalPrintingDataManager : IPersonalPrintingManager
{
}
