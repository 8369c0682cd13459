/*
 * Registers Web API routes, global filters and the controller selector. Register can run more than
 * once, because each route is added only if its name is not yet present.
 */
using Castle.Windsor;
using DalroTo.BriteLio.Service.Attribute.Filter;
using DalroTo.BriteLio.Service.Config;
using DalroTo.BriteLio.Service.Extensions;
using System.Web.Http;
using System.Web.Http.Dispatcher;

namespace DalroTo.BriteLio.Service
{
    public static class WebApiConfig
    {
        public static void Register(IWindsorContainer container, HttpConfiguration config)
        {
            // Web API configuration and services

            // Web API routes
            if (!config.Routes.ContainsKey("DefaultApi"))
            {
                // A path such as api/devices/list has a controller and an action after api, so it
                // matches here.
                config.Routes.MapHttpRoute(
                    name: "DefaultApi",
                    routeTemplate: "api/{controller}/{action}",
                    defaults: null
                );
            }
            if(!config.Routes.ContainsKey("ExplicitApi"))
            {
                config.Routes.MapHttpRoute(
                    name: "ExplicitApi",
                    routeTemplate: "api/{version}/{controller}/{action}",
                    defaults: new { version = RouteParameter.Optional }
                );
            }
            config.AddInjectedFilter<LoggingFilterAttribute>();
            config.AddInjectedFilter<TpbxTokenAuthorizationFilter>();
            config.AddInjectedFilter<VersionAuthorizationFilter>();
            config.AddInjectedFilter<MibeZaExceptionFilterAttribute>();

            // hook up version selection
            config.Services.Replace(typeof(IHttpControllerSelector), new NamespaceHttpControllerSelector(
                    GlobalConfiguration.Configuration, "v1", "version", "controller"
                ));
        }
    }
}
