/*
 * Starts the Web API application. Logging is set up first, then a Windsor container is configured
 * and attached to Web API. Finally a few services are resolved to set the device theme and start
 * background work. OnStartUp hands its resolved services to SetSystemInfo and StartServices and
 * releases each one afterwards.
 */
using System.Diagnostics.CodeAnalysis;
using log4net.Config;
using Castle.Windsor;
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Config.Data.Manager;
using DalroTo.BriteLio.Config.Hosting;
using DalroTo.BriteLio.Config.Hosting.DebianService;
using DalroTo.BriteLio.Service.Logging;
using DalroTo.BriteLio.Transport.Models;
using DalroTo.BriteLio.Transport.Models.Ezeep;
using System;
using System.Net;
using System.Web.Http;

namespace DalroTo.BriteLio.Service
{
    [ExcludeFromCodeCoverage]
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            StartLogging();

            var container = new WindsorContainer();
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // WindsorConfig installs the components and sets the dependency resolver before
            // WebApiConfig adds routes, filters and the controller selector.
            WindsorConfig.Register(container, GlobalConfiguration.Configuration);
            WebApiConfig.Register(container, GlobalConfiguration.Configuration);


            OnStartUp(container);
        }

        private void OnStartUp(WindsorContainer container)
        {
            var hostService = container.Resolve<IHost>();
            var settings = container.Resolve<ISettings>();
            var maintMgr = container.Resolve<IMaintenanceDataManager>();
            var autoAdd = container.Resolve<IAutoAddService>();
            var ezeepMgr = container.Resolve<IEzeepManager>();

            SetSystemInfo(hostService, settings, maintMgr);
            StartServices(autoAdd, hostService, ezeepMgr);

            // Each service is released once start-up work is done, so the container can end
            // anything it tracks.
            if (hostService != null) container.Release(hostService);
            if (settings != null) container.Release(settings);
            if (maintMgr != null) container.Release(maintMgr);
            if (autoAdd != null) container.Release(autoAdd);
            if (ezeepMgr != null) container.Release(ezeepMgr);
        }

        private static void StartServices(IAutoAddService autoAdd, IHost host, IEzeepManager ezeepManager)
        {
            if (autoAdd != null) autoAdd.Start();
            if (host != null) host.ServiceAction(Names.BonjourService, DebianServiceAction.Reload);

            // Online is called only when the stored data has a non-blank refresh token. Any
            // exception is swallowed, including one from a null manager or from GetData, so
            // start-up still completes.
            try
            {
                if (!string.IsNullOrWhiteSpace((ezeepManager.GetData())?.RefreshToken))
                {
                    ezeepManager.Online();
                }
            }
            catch (Exception) { /* ignore */ }
        }

        /// <summary>
        /// The theme is Ezeep only when a host exists and the jumper pin reads true; the pin
        /// defaults to 24 when settings or its EzeepJumperPin is null.
        /// </summary>
        private static void SetSystemInfo(IHost host, ISettings settings, IMaintenanceDataManager maintMgr)
        {
            // Find out if we are dalroto (0) or ezeep (1)
            Global.Theme = (host != null && host.ReadPin(settings?.EzeepJumperPin ?? 24)) ? Theme.Ezeep : Theme.DalroTo;

            // Final touches
            if (maintMgr != null)
            {
                // clear reboot state as maintenance is no longer active
                maintMgr.Action(action =>
                {
                    action.Data.IsRestarting = false;
                    action.Data.IsEzeep = Global.Theme == Theme.Ezeep;

                    return action.Data;
                }, false);
            }

            // Application state is shared by all requests, so Lock and UnLock guard the write of
            // X-THEME.
            System.Web.HttpContext.Current.Application.Lock();
            System.Web.HttpContext.Current.Application["X-THEME"] = Global.Theme == Theme.Ezeep ? "ezeep" : "dalroto";
            System.Web.HttpContext.Current.Application.UnLock();
        }

        private void StartLogging()
        {
            // Loads the log4net configuration before any logger is used, so the handlers created
            // below write to the configured appenders.
            XmlConfigurator.Configure();

            var log = new AppDomainExceptionLogHandler(new Log4NetLogHandler());
            log.RegisterUnhandledExceptions(AppDomain.CurrentDomain);
            log.RegisterFirstChanceExceptions(AppDomain.CurrentDomain);
        }
    }
}
