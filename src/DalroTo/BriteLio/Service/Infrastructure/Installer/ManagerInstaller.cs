/*
 * Wires the configuration data managers into a Castle Windsor container by mapping each manager
 * interface to one implementation in a single registration call. Most managers are transient, so
 * every resolution creates a new object. The index cache and the proxy data manager are
 * singletons, so one instance of each is shared for the container's lifetime. One monitoring
 * manager is registered only by its concrete class.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using DalroTo.BriteLio.Config.Data.Manager;
using DalroTo.BriteLio.Config.Data.Manager.Interfaces;

namespace DalroTo.BriteLio.Service.Infrastructure.Installer
{
  public class ManagerInstaller : IWindsorInstaller
  {
    /// <summary>
    /// Run this once per container, because registering the same components again makes Windsor
    /// reject the duplicate component names.
    /// </summary>
    public void Install(IWindsorContainer container, IConfigurationStore store)
    {
      // Of the 23 registrations, 21 are transient and two are singletons. SnmpMonitoringManager
      // has no interface mapping, so a dependency on it must name the class directly. IIndexCache
      // and IProxyDataManager resolve to one shared object each, so any state they hold persists
      // across all transient managers that depend on them. Changing either of them to transient
      // would give every consumer its own separate copy. Windsor tracks disposable transients
      // until they are released, so code that resolves managers by hand should release them.
      container.Register(
        Component
          .For<IAutoAddManager>()
          .ImplementedBy<AutoAddManager>()
          .LifestyleTransient(),
        Component
          .For<IBackupDataManager>()
          .ImplementedBy<BackupDataManager>()
          .LifestyleTransient(),
        Component
          .For<IPersonalPrintingManager>()
          .ImplementedBy<PersonalPrintingDataManager>()
          .LifestyleTransient(),
        Component
          .For<ILogManager>()
          .ImplementedBy<LogsManager>()
          .LifestyleTransient(),
         Component
          .For<IPPActivityManager>()
          .ImplementedBy<PersonalPrintingActivityManager>()
          .LifestyleTransient(),
        Component
          .For<ISystemDataManager>()
          .ImplementedBy<SystemDataManager>()
          .LifestyleTransient(),
        Component
          .For<IFindPrinterManager>()
          .ImplementedBy<FindPrinterManager>()
          .LifestyleTransient(),
        Component
          .For<IFirmwareUpdateManager>()
          .ImplementedBy<FirmwareUpdateManager>()
          .LifestyleTransient(),
        Component
          .For<IMaintenanceDataManager>()
          .ImplementedBy<MaintenanceDataManager>()
          .LifestyleTransient(),
                Component
          .For<INetworkDataManager>()
          .ImplementedBy<NetworkDataManager>()
          .LifestyleTransient(),
        Component
          .For<IPersonalPrintingMappingManager>()
          .ImplementedBy<PersonalPrintingMappingManager>()
          .LifestyleTransient(),
        Component
          .For<ISnmpAgentManager>()
          .ImplementedBy<SnmpAgentManager>()
          .LifestyleTransient(),
        Component
          .For<ISnmpManagerManager>()
          .ImplementedBy<SnmpManager>()
          .LifestyleTransient(),
        Component
          .For<ISecurityDataManager>()
          .ImplementedBy<SecurityDataManager>()
          .LifestyleTransient(),
        Component
          .For<IServiceDataManager>()
          .ImplementedBy<ServiceDataManager>()
          .LifestyleTransient(),
        Component
          .For<ITokenDataManager>()
          .ImplementedBy<TokenDataManager>()
          .LifestyleTransient(),
        Component
          .For<ITimeDataManager>()
          .ImplementedBy<TimeDataManager>()
          .LifestyleTransient(),
        Component
          .For<IUsbPrinterManager>()
          .ImplementedBy<UsbPrinterManager>()
          .LifestyleTransient(),
        Component
          .For<IStratoSettingsManager>()
          .ImplementedBy<StratoSettingsManager>()
          .LifestyleTransient(),
        Component
          .For<IEzeepManager>()
          .ImplementedBy<EzeepManager>()
          .LifestyleTransient(),
        Component
          .For<SnmpMonitoringManager>()
          .LifestyleTransient(),
        Component
          .For<IIndexCache>()
          .ImplementedBy<IndexCache>()
          .LifestyleSingleton(),
        Component
          .For<IProxyDataManager>()
          .ImplementedBy<ProxyDataManager>()
          .LifestyleSingleton()
        );

    }
  }
}
