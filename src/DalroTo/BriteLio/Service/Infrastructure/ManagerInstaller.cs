/*
 * Binds each data manager service to its implementing class in the Windsor container, all with a
 * transient lifestyle so every resolve yields a new manager. Generic services are closed
 * IDataManager types named by the using aliases, one per transport model such as personal
 * printing, log, system and SNMP settings. The last entry registers the SNMP monitoring manager as
 * a concrete class with no interface.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using DalroTo.BriteLio.Config.Data.Manager;
using PersonalPrintingManager = DalroTo.BriteLio.Config.Data.Manager.PersonalPrintingDataManager;
using SnmpMonitoring = DalroTo.BriteLio.Config.Data.Manager.SnmpMonitoringManager; 
using IPersonalPrintingManager = DalroTo.BriteLio.Config.Data.Manager.IDataManager<DalroTo.BriteLio.Transport.Models.PersonalPrinting.FollowMeConfig>;
using IPPActivityManager = DalroTo.BriteLio.Config.Data.Manager.IDataManager<DalroTo.BriteLio.Transport.Models.PersonalPrinting.PPActivity>;
using ILogManager = DalroTo.BriteLio.Config.Data.Manager.IDataManager<DalroTo.BriteLio.Transport.Models.Maintenance.LogConfig>;
using ISystemDataManager = DalroTo.BriteLio.Config.Data.Manager.IDataManager<DalroTo.BriteLio.Transport.Models.Maintenance.SystemConfig>;
using ISnmpAgentManager = DalroTo.BriteLio.Config.Data.Manager.IDataManager<DalroTo.BriteLio.Transport.Models.SNMP.SnmpAgentConfig>;
using ISnmpManager = DalroTo.BriteLio.Config.Data.Manager.IDataManager<DalroTo.BriteLio.Transport.Models.SNMP.SnmpGlobalConfig>;
using ISecurityDataManager = DalroTo.BriteLio.Config.Data.Manager.Interfaces.ISecurityDataManager;

namespace DalroTo.BriteLio.Service.Infrastructure
{
    public class ManagerInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(Component
                .For<IBackupDataManager>()
                .ImplementedBy<BackupDataManager>().LifestyleTransient());

            container.Register(Component
                .For<IUsbPrinterManager>()
                .ImplementedBy<UsbPrinterManager>().LifestyleTransient());

            container.Register(Component.For<IMaintenanceDataManager>()
                .ImplementedBy<MaintenanceDataManager>().LifestyleTransient());

            container.Register(Component.For<INetworkDataManager>()
                .ImplementedBy<NetworkDataManager>().LifestyleTransient());

            container.Register(Component.For<ITimeDataManager>()
                .ImplementedBy<TimeDataManager>().LifestyleTransient());

            container.Register(Component.For<ISecurityDataManager>()
                .ImplementedBy<SecurityDataManager>().LifestyleTransient());

            container.Register(Component.For<IServiceDataManager>()
                .ImplementedBy<ServiceDataManager>().LifestyleTransient());

            container.Register(Component.For<ITokenDataManager>()
                .ImplementedBy<TokenDataManager>().LifestyleTransient());

            container.Register(Component.For<IFirmwareUpdateManager>()
                .ImplementedBy<FirmwareUpdateManager>().LifestyleTransient());

            // IPersonalPrintingManager is an alias for IDataManager of FollowMeConfig, so this
            // binding answers requests for that closed generic type, not a separate interface.
            container.Register(Component.For<IPersonalPrintingManager>()
                .ImplementedBy<PersonalPrintingManager>().LifestyleTransient());

            // Same open interface as the line above but closed over PPActivity, so the two
            // bindings never collide.
            container.Register(Component.For<IPPActivityManager>()
                .ImplementedBy<PersonalPrintingActivityManager>().LifestyleTransient());

            container.Register(Component.For<ILogManager>()
                .ImplementedBy<LogsManager>().LifestyleTransient());

            container.Register(Component.For<ISystemDataManager>()
                .ImplementedBy<SystemDataManager>().LifestyleTransient());

            // Agent and global SNMP settings are separate closed types, so each manager is
            // resolved independently.
            container.Register(Component.For<ISnmpAgentManager>()
                .ImplementedBy<SnmpAgentManager>().LifestyleTransient());

            container.Register(Component.For<ISnmpManager>()
                .ImplementedBy<SnmpManager>().LifestyleTransient());

            // With no ImplementedBy, SnmpMonitoringManager is both service and implementation, so
            // consumers must depend on that class itself; being transient, each consumer gets a
            // new manager, while the monitoring backend is registered as a single shared instance
            // by the backend installer.
            container.Register(Component.For<SnmpMonitoring>().LifestyleTransient());
        }
    }
}
