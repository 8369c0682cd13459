using BriteLio.Transport.Models.Service;

namespace BriteLio.Config.Data.Manager.Interfaces;

public interface IServiceDataManager : IDataManager<ServiceConfig>
{
    /// <summary>How many configured printers carry the New flag.</summary>
    int NewCount { get; }
}
