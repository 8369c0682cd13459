using BriteLio.Config.Data.Backend.Certificate;
using BriteLio.Config.Data.Backend.Service;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Service;

namespace BriteLio.Config.Data.Manager;

public class ServiceDataManager : DataManagerBase<ServiceConfig>, IServiceDataManager
{
    private readonly IExternCertificateBackend _certificates;

    public ServiceDataManager(IInternServiceDataBackend internBackend, IExternCertificateBackend certificates) : base(internBackend)
    {
        _certificates = certificates;
    }

    public int NewCount => GetData().PrinterConfig?.Printers?.Count(p => p.New) ?? 0;

    /// <summary>The certificate list always comes from the certificate store.</summary>
    public override ServiceConfig GetData()
    {
        var data = base.GetData();
        data.CertificateConfig = _certificates.LoadData();
        return data;
    }

    /// <summary>Stored certificates that the saved list leaves out are removed from the store.</summary>
    protected override void Save(ServiceConfig data, bool applyToRuntime)
    {
        _certificates.SaveData(data.CertificateConfig);
        base.Save(data, applyToRuntime);
    }
}
