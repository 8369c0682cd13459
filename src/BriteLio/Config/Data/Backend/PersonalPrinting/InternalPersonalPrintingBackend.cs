using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.PersonalPrinting.RequestModel;

namespace BriteLio.Config.Data.Backend.PersonalPrinting;

/// <summary>
/// Keeps the personal printing mapping in the data folder.
/// </summary>
public class InternalPersonalPrintingBackend : JsonInternBackend<PPRequestModel>, IInternalPersonalPrintingBackend
{
    public InternalPersonalPrintingBackend(ISettings settings) : base(settings, "personalprinting.json")
    {
    }
}
