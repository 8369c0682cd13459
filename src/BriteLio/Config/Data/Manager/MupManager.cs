using BriteLio.Config.Data.Backend.Mup;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Mup.Lib.Model;

namespace BriteLio.Config.Data.Manager;

/// <summary>
/// Universal print: device-code sign-in, registration of the configured printers and the device's
/// IPP proxy for each of them.
/// </summary>
public class MupManager : IMupManager
{
    private readonly IMupTokenBackend _tokenBackend;
    private readonly IMupPrinterRegisterBackend _registerBackend;
    private readonly IIppProxyBackend _ippProxyBackend;
    private readonly IServiceDataManager _serviceDataManager;

    public MupManager(IMupTokenBackend tokenBackend, IMupPrinterRegisterBackend registerBackend, IIppProxyBackend ippProxyBackend, IServiceDataManager serviceDataManager)
    {
        _tokenBackend = tokenBackend;
        _registerBackend = registerBackend;
        _ippProxyBackend = ippProxyBackend;
        _serviceDataManager = serviceDataManager;
    }

    public Task<LinkAndCodeResponse> GetLinkAndCode(CancellationToken ct)
    {
        return _tokenBackend.RequestDeviceCode(ct);
    }

    public async Task<MupTokenResult> PollToken(LinkAndCodeResponse linkAndCode, CancellationToken ct)
    {
        // The sign-in service answers "pending" until the user has signed in, and an error once
        // the code has expired.
        var interval = TimeSpan.FromSeconds(Math.Max(1, linkAndCode.Interval));
        string token;
        while ((token = await _tokenBackend.RequestToken(linkAndCode.DeviceCode, ct)) == null)
            await Task.Delay(interval, ct);
        return new MupTokenResult { AccessToken = token };
    }

    public async Task PublishPrinters(string userToken, CancellationToken ct)
    {
        foreach (var printer in _serviceDataManager.GetData().PrinterConfig?.Printers ?? [])
        {
            var printerUri = await _registerBackend.Register(userToken, printer.PrnName, ct);
            _ippProxyBackend.Setup(printer.PrnName, printerUri);
        }
    }

    public void StartIppProxies()
    {
        _ippProxyBackend.StartAll();
    }
}
