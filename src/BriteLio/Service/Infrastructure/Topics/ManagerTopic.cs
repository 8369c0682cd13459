/*
 * Registers the manager classes with the dependency-injection container, mostly as transient
 * interface-to-class mappings. Two singletons, the index cache and the task manager, are created
 * once and shared by every consumer, so state they hold persists for the container's lifetime.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using BriteLio.Common.Tasks;
using BriteLio.Config.Data.Manager;
using BriteLio.Config.Data.Manager.AutoAddPrinter;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Service.Infrastructure.Topics.Base;
using BriteLio.Transport.Models.PersonalPrinting;

namespace BriteLio.Service.Infrastructure.Topics
{
    public class ManagerTopic : TopicRegistrationBase
    {
        public override void Register(
            IServiceCollection services,
            IConfiguration configuration,
            IWebHostEnvironment environment)
        {
            // One IndexCache for the whole container; whatever it caches is visible to every
            // manager that receives it.
            services.AddSingleton<IIndexCache, IndexCache>();
            services.AddTransient<IAutoAddManager, AutoAddManager>();
            services.AddTransient<IBackupDataManager, BackupDataManager>();
            services.AddTransient<IPersonalPrintingManager, PersonalPrintingDataManager>();
            services.AddTransient<ILogManager, LogsManager>();
            // PersonalPrintingActivityManager is also bound to IPPActivityManager below; as
            // transient registrations they give two independent instances, not one shared object.
            services.AddTransient<IDataManager<PPActivity>, PersonalPrintingActivityManager>();
            services.AddTransient<IFindPrinterManager, FindPrinterManager>();
            services.AddTransient<IFirmwareUpdateManager, FirmwareUpdateManager>();
            services.AddTransient<IMaintenanceDataManager, MaintenanceDataManager>();
            services.AddTransient<INetworkDataManager, NetworkDataManager>();
            services.AddTransient<IPersonalPrintingMappingManager, PersonalPrintingMappingManager>();
            services.AddTransient<ISnmpAgentManager, SnmpAgentManager>();
            services.AddTransient<ISnmpManagerManager, SnmpManager>();
            services.AddTransient<IWlanManager, WlanManager>();
            services.AddTransient<ISecurityDataManager, SecurityDataManager>();
            services.AddTransient<IServiceDataManager, ServiceDataManager>();
            services.AddTransient<ITokenDataManager, TokenDataManager>();
            services.AddTransient<ITimeDataManager, TimeDataManager>();
            services.AddTransient<IUsbPrinterManager, UsbPrinterManager>();
            services.AddTransient<IUsbPortMigration, UsbPortMigration>();
            // Registered only as its concrete class, so consumers must request
            // SnmpMonitoringManager itself; asking for an interface it implements would not
            // resolve.
            services.AddTransient<SnmpMonitoringManager>();
            services.AddTransient<IStratoSettingsManager, StratoSettingsManager>();
            services.AddTransient<IEzeepManager, EzeepManager>();
            services.AddTransient<IPPActivityManager, PersonalPrintingActivityManager>();
            services.AddTransient<ISystemDataManager, SystemDataManager>();
            services.AddTransient<IMupManager, MupManager>();
            services.AddTransient<ICupsManager, CupsManager>();
            // Singleton, so one task manager is shared; any transient dependencies it takes are
            // created once and kept for its lifetime.
            services.AddSingleton<ITaskManager, SimpleTaskManager>();
            services.AddTransient<IProxyDataManager, ProxyDataManager>();
        }
    }
}
