using BriteLio.Common;
using BriteLio.Common.Logging;
using BriteLio.Config.Data.Manager.AutoAddPrinter;
using BriteLio.Config.Data.Manager.Interfaces;
using BriteLio.Config.Hosting;

namespace BriteLio.Service.Extensions
{
    /// <summary>
    /// The startup steps that run once when the service starts.
    /// </summary>
    public static class ApplicationBuilderExtensions
    {
        /// <summary>Sets the theme the service runs under from the settings.</summary>
        public static IApplicationBuilder SetGlobals(this IApplicationBuilder app)
        {
            var settings = app.ApplicationServices.GetRequiredService<ISettings>();
            Global.THEME = Enum.TryParse<Theme>(settings.Theme, out var theme) ? theme : default;
            return app;
        }

        /// <summary>Clears the reboot state, as the service runs again, and stores the UI version.</summary>
        public static IApplicationBuilder SetRebootDone(this IApplicationBuilder app)
        {
            return Run(app, services => services.GetRequiredService<IMaintenanceDataManager>().Action(action =>
            {
                action.Data.IsRestarting = false;
                action.Data.Frontend = typeof(ApplicationBuilderExtensions).Assembly.GetName().Version?.ToString();
            }, false));
        }

        /// <summary>Brings the ezeep connector online when a refresh token is stored, without holding up the start.</summary>
        public static IApplicationBuilder SetStartService(this IApplicationBuilder app)
        {
            var ezeepManager = app.ApplicationServices.GetRequiredService<IEzeepManager>();
            var log = app.ApplicationServices.GetRequiredService<ILogService>().GetHandler(ezeepManager);
            Task.Run(ezeepManager.Online).ContinueWith(task => log.Error(task.Exception?.InnerException), TaskContinuationOptions.OnlyOnFaulted);
            return app;
        }

        /// <summary>Applies the stored SNMP proxy setting to the device's agent.</summary>
        public static IApplicationBuilder SnmpProxy(this IApplicationBuilder app)
        {
            return Run(app, services => services.GetRequiredService<ISnmpManagerManager>().ApplyStoredProxy());
        }

        /// <summary>Points printers stored under an old USB port name at the connected printer.</summary>
        public static IApplicationBuilder MigrateUsbPorts(this IApplicationBuilder app)
        {
            return Run(app, services => services.GetRequiredService<IUsbPortMigration>().Migrate());
        }

        /// <summary>Starts automatic adding when it is switched on.</summary>
        public static IApplicationBuilder StartAutoAdd(this IApplicationBuilder app)
        {
            return Run(app, services => services.GetRequiredService<IAutoAddService>().StartIfActive());
        }

        /// <summary>Starts the IPP proxies of the universal-print printers.</summary>
        public static IApplicationBuilder StartMup(this IApplicationBuilder app)
        {
            return Run(app, services => services.GetRequiredService<IMupManager>().StartIppProxies());
        }

        /// <summary>Runs one step; a step that fails is logged and the start goes on.</summary>
        private static IApplicationBuilder Run(IApplicationBuilder app, Action<IServiceProvider> step)
        {
            using var scope = app.ApplicationServices.CreateScope();
            try
            {
                step(scope.ServiceProvider);
            }
            catch (Exception e)
            {
                scope.ServiceProvider.GetRequiredService<ILogService>().GetHandler(app).Error(e);
            }
            return app;
        }
    }
}
