using BriteLio.Transport.Models.PersonalPrinting;

namespace BriteLio.Config.Data.Backend.PersonalPrinting;

/// <summary>
/// The activity record of the device's personal printing service: that service keeps it, so
/// it is the stored model of the activity manager.
/// </summary>
public interface IExternPpActivityBackend : IInternalDataBackend<PPActivity>
{
}
