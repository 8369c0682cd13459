/*
 * Collects a configuration backup from the separate data managers and restores one. GetData reads
 * each area as it is now, and takes the printer, SSL, DalroTo and ezeep token parts from a single
 * service model. SaveData writes each area present in the backup through that area's own Action,
 * so each area is saved as its own change, and a null area keeps what is stored. Security and
 * service are merged field by field, the other areas are replaced whole, and network is restored
 * last.
 */
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Transport.Models.Maintenance;

namespace BriteLio.Config.Data.Manager;

public class BackupDataManager : IBackupDataManager
{
    private readonly ISecurityDataManager _security;
    private readonly IServiceDataManager _service;
    private readonly IFindPrinterManager _findPrinter;
    private readonly ISnmpAgentManager _snmpAgent;
    private readonly ISnmpManagerManager _snmpManager;
    private readonly INetworkDataManager _network;
    private readonly ITimeDataManager _time;
    private readonly ILogManager _logging;
    private readonly IProxyDataManager _proxy;
    private readonly IPersonalPrintingMappingManager _personalPrinting;

    public BackupDataManager(ISecurityDataManager security, IServiceDataManager service, IFindPrinterManager findPrinter,
        ISnmpAgentManager snmpAgent, ISnmpManagerManager snmpManager, INetworkDataManager network, ITimeDataManager time,
        ILogManager logging, IProxyDataManager proxy, IPersonalPrintingMappingManager personalPrinting)
    {
        _security = security;
        _service = service;
        _findPrinter = findPrinter;
        _snmpAgent = snmpAgent;
        _snmpManager = snmpManager;
        _network = network;
        _time = time;
        _logging = logging;
        _proxy = proxy;
        _personalPrinting = personalPrinting;
    }

    public ConfigurationBackup GetData()
    {
        // Read once, so the four service parts come from the same model.
        var service = _service.GetData();
        return new ConfigurationBackup
        {
            Security = _security.GetData(),
            Printer = service.PrinterConfig,
            FindPrinter = _findPrinter.GetData(),
            SnmpAgent = _snmpAgent.GetData(),
            SnmpManager = _snmpManager.GetData(),
            Network = _network.GetData(),
            Time = _time.GetData(),
            Logging = _logging.GetData(),
            SslConfig = service.SslConfig,
            HttpProxy = _proxy.GetData(),
            DalroTo = service.DalroToConfig,
            PersonalPrinting = _personalPrinting.GetData(),
            EzeepRefreshToken = service.EzeepConfig?.RefreshToken,
        };
    }

    public void SaveData(ConfigurationBackup backup)
    {
        if (backup.Security != null)
        {
            _security.Action(action =>
            {
                // The plain password is always cleared. The hash is taken from the backup only
                // when one is present, so a backup without a hash keeps the current stored hash.
                action.Data.IsHidden = backup.Security.IsHidden;
                action.Data.Password = string.Empty;
                if (!string.IsNullOrWhiteSpace(backup.Security.HashedPassword))
                    action.Data.HashedPassword = backup.Security.HashedPassword;
            });
        }

        // Each service part is replaced only when the backup holds it. For example, a backup with
        // only Printer set leaves the SSL and DalroTo settings as stored.
        _service.Action(action =>
        {
            action.Data.PrinterConfig = backup.Printer ?? action.Data.PrinterConfig;
            action.Data.SslConfig = backup.SslConfig ?? action.Data.SslConfig;
            action.Data.DalroToConfig = backup.DalroTo ?? action.Data.DalroToConfig;
            // Only the token is written into the stored EzeepConfig; its other fields stay.
            if (!string.IsNullOrWhiteSpace(backup.EzeepRefreshToken))
                action.Data.EzeepConfig.RefreshToken = backup.EzeepRefreshToken;
        });

        Restore(_findPrinter, backup.FindPrinter);
        Restore(_snmpManager, backup.SnmpManager);
        Restore(_snmpAgent, backup.SnmpAgent);
        Restore(_time, backup.Time);
        Restore(_logging, backup.Logging);
        Restore(_proxy, backup.HttpProxy);
        Restore(_personalPrinting, backup.PersonalPrinting);
        // Last: applying the network settings may move the device to another address.
        Restore(_network, backup.Network);
    }

    /// <summary>
    /// Replaces the whole stored model with the backup's, using Action's default applyToRuntime; a
    /// null area leaves that manager untouched.
    /// </summary>
    private static void Restore<T>(IDataManager<T> manager, T data) where T : class
    {
        if (data != null)
            manager.Action(action => action.Data = data);
    }
}
