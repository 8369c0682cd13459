using BriteLio.Config.Data.Backend.PersonalPrinting;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.PersonalPrinting;

namespace BriteLio.Config.Data.Manager;

/// <summary>
/// The activity the device's personal printing service records, read from its record.
/// </summary>
public class PersonalPrintingActivityManager : DataManagerBase<PPActivity>, IPPActivityManager
{
    public PersonalPrintingActivityManager(IExternPpActivityBackend activityBackend) : base(activityBackend)
    {
    }
}
