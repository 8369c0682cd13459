/*
 * Registers every ApiController subclass in this assembly with Windsor, so that each controller
 * instance lives for a single web request.
 */
using System.Web.Http;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

namespace DalroTo.BriteLio.Service.Infrastructure.Installer
{
	public class ControllerInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			container.Register(Classes.FromAssembly(typeof(ControllerInstaller).Assembly)
				.BasedOn<ApiController>()
				.LifestylePerWebRequest());
		}
	}
}
