/*
 * Registers every class deriving from the Web API ApiController in this installer's assembly with
 * Windsor, one instance per web request, so controllers get their dependencies injected.
 */
using System.Web.Http;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

namespace DalroTo.BriteLio.Service.Infrastructure
{
    public class ControllerInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Classes.FromAssembly(typeof(ControllerInstaller).Assembly)
                    .BasedOn<ApiController>()
                    .LifestylePerWebRequest()
            );
        }
    }
}
