/*
 * Registers one prebuilt log handler as the container's ILogService.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using DalroTo.BriteLio.Common.Logging;


namespace DalroTo.BriteLio.Service.Infrastructure
{
    public class LoggerInstaller  : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Every resolve returns this same object; Windsor does not construct it or inject its
            // constructor argument.
            container.Register(
                Component.For<ILogService>().Instance(new Logging.Log4NetLogHandler(null)));
        }
    }
}
