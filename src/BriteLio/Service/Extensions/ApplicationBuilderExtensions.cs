using BriteLio.Common;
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

        public static IApplicationBuilder SetStartService(this IApplicationBuilder app)
        {
            return app;
        }

        public static IApplicationBuilder SnmpProxy(this IApplicationBuilder app)
        {
            return app;
        }

        public static IApplicationBuilder MigrateUsbPorts(this IApplicationBuilder app)
        {
            return app;
        }

        public static IApplicationBuilder StartAutoAdd(this IApplicationBuilder app)
        {
            return app;
        }

        public static IApplicationBuilder StartMup(this IApplicationBuilder app)
        {
            return app;
        }

        private static IApplicationBuilder Run(IApplicationBuilder app, Action<IServiceProvider> step)
        {
            using var scope = app.ApplicationServices.CreateScope();
            step(scope.ServiceProvider);
            return app;
        }
    }
}
