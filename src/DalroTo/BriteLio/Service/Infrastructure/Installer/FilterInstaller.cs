/*
 * Registers four filter classes with a Castle Windsor container as transient components, so each
 * resolution builds a new filter instance instead of sharing one across requests.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using DalroTo.BriteLio.Service.Attribute.Filter;

namespace DalroTo.BriteLio.Service.Infrastructure.Installer
{
    public class FilterInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Each filter is registered as its own concrete class, so code that resolves them must
            // ask for that class, not an interface.
            container.Register(Component.For<LoggingFilterAttribute>()
                .LifestyleTransient());
            container.Register(Component.For<TpbxTokenAuthorizationFilter>()
                .LifestyleTransient());
            container.Register(Component.For<VersionAuthorizationFilter>()
              .LifestyleTransient());
            container.Register(Component.For<MibeZaExceptionFilterAttribute>()
              .LifestyleTransient());
        }
    }
}
