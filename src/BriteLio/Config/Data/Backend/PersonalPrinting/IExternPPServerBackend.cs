using BriteLio.Transport.Models.PersonalPrinting;
using BriteLio.Transport.Models.PersonalPrinting.RequestModel;

namespace BriteLio.Config.Data.Backend.PersonalPrinting;

public interface IExternPPServerBackend
{
    /// <summary>Asks each server of the mapping for its version and activation state.</summary>
    PPVersionResponse RequestServersVersion(PPRequestModel servers);
}
