/*
 * Configures the Windsor container for the service and makes it Web API's dependency resolver.
 */
using System.Diagnostics.CodeAnalysis;
using Castle.MicroKernel;
using Castle.MicroKernel.ModelBuilder;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Castle.Windsor.Installer;
using DalroTo.BriteLio.Service.Infrastructure;
using System.Web.Http;

namespace DalroTo.BriteLio.Service
{
    [ExcludeFromCodeCoverage]
    public static class WindsorConfig
    {
        public static void Register(IWindsorContainer container, HttpConfiguration config, IContributeComponentModelConstruction contributor = null)
        {
            // The release policy and optional contributor are set before Install, so every
            // component installed from this assembly is built and tracked under them.
            container.Kernel.ReleasePolicy = new TrulyTransientReleasePolicy(container.Kernel);
            if (contributor != null) container.Kernel.ComponentModelBuilder.AddContributor(contributor);
            container.Install(FromAssembly.This());
            config.DependencyResolver = new CastleDependencyResolver(container);
        }
    }
}
