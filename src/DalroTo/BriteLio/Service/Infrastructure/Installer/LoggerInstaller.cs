using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Service.Logging;

namespace DalroTo.BriteLio.Service.Infrastructure.Installer
{
    /// <summary>
    /// Windsor Instaler to register logging class 
    /// </summary>
    public class LoggerInstaller : IWindsorInstaller
    {
        /// <summary>
        /// Windsor Instaler to register logging class 
        /// </summary>
        /// <param name="container"></param>
        /// <param name="store"></param>
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // One Log4NetLogHandler is created here at install time, and resolves of ILogService
            // are served from this single instance.
            container.Register(
                Component.For<ILogService>()
                    .Instance(new Log4NetLogHandler())
                    .LifestyleTransient()
            );
        }
    }
}
