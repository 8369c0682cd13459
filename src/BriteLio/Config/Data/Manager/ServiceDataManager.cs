using BriteLio.Config.Data.Backend.Service;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Service;

namespace BriteLio.Config.Data.Manager;

public class ServiceDataManager : DataManagerBase<ServiceConfig>, IServiceDataManager
{
    public ServiceDataManager(IInternServiceDataBackend internBackend) : base(internBackend)
    {
    }

    public int NewCount => GetData().PrinterConfig?.Printers?.Count(p => p.New) ?? 0;
}
