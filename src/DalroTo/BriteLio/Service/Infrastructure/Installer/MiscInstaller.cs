/*
 * Registers the service's remaining components in the Windsor container: contexts, settings,
 * certificate stores and helpers, shells, file system, host, config editors, task manager, printer
 * cache, the socket and two generated factories. Several registrations read paths from the shared
 * settings singleton when they are built. The certificate stores are combined into one multi-store
 * with the in-memory store as primary. The typed factory facility is added between the two
 * register calls, so the factory interfaces are registered only after it exists.
 */
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel;
using Castle.MicroKernel.Context;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Newtonsoft.Json;
using DalroTo.BriteLio.Common.Certificates;
using DalroTo.BriteLio.Common.Hosting;
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Common.Tasks;
using DalroTo.BriteLio.Config.Data.Backend.DiscoverPrinter;
using DalroTo.BriteLio.Config.Data.Manager;
using DalroTo.BriteLio.Config.Data.Manager.Interfaces;
using DalroTo.BriteLio.Config.File.Editor;
using DalroTo.BriteLio.Config.Hosting;
using DalroTo.BriteLio.Config.Properties;
using DalroTo.BriteLio.Config.Websocket;
using DalroTo.BriteLio.Transport.Models.Resolve;
using DalroTo.BriteLio.Transport.Translation;

namespace DalroTo.BriteLio.Service.Infrastructure.Installer
{
    /// <summary>
    /// Windsor Installer to register additional classes  
    /// </summary>
    public class MiscInstaller : IWindsorInstaller
    {
        /// <summary>
        /// Windsor Installer to register additional classes  
        /// </summary>
        /// <param name="container"></param>
        /// <param name="store"></param>
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Singleton components share one instance per container, while transient ones are
            // created on each resolve, so the per-request and per-task contexts are never shared.
            container.Register(
                Component.For<IRequestContext>().ImplementedBy<RequestContext>().LifestyleTransient(),
                Component.For<ITaskContext>().ImplementedBy<AdditionalTaskContext>().LifestyleTransient(),
                Component.For<ISettings>().Instance(Settings.Instance).LifestyleSingleton(),
                Component
                    .For<ICertificateStore>()
                    .ImplementedBy<CertificateMultiStore>()
                    .DynamicParameters((IKernel k, IDictionary p) =>
                    {
                        // DynamicParameters supplies constructor arguments by name when the
                        // component is built, so these keys must match the CertificateMultiStore
                        // constructor's parameter names; as a singleton, this runs once.
                        p["primaryStore"] = k.Resolve<CertificateMemoryStore>();
                        // The additional stores are passed in this order (flat directory, mono,
                        // mono btls), and because each is a singleton, the multi-store holds the
                        // same instances any other consumer resolves.
                        p["additionalStores"] = new ICertificateStore[]
                        {
                            k.Resolve<CertificateFlatDirStore>(),
                            k.Resolve<CertificateMonoStore>(),
                            k.Resolve<CertificateMonoBtlsStore>()
                        };
                    })
                    .LifestyleSingleton(),
                Component
                    .For<ICertificateLoader>()
                    .ImplementedBy<CertificateLoader>()
                    .DynamicParameters((IKernel k, IDictionary p) =>
                    {
                        // The loader is transient, so these arguments, including the temp folder
                        // read from settings, are recomputed on every resolve.
                        p["innerFormat"] = CertificateFormat.PEM;
                        p["tempDir"] = k.Resolve<ISettings>().HubCertTempFolderPath;
                    })
                    .LifestyleTransient(),
                Component
                    .For<CertificateFlatDirStore>()
                    .DynamicParameters((IKernel k, IDictionary p) =>
                    {
                        // The certificate directory is read from settings only when this singleton
                        // is first created, so later changes to the setting do not reach it.
                        p["dir"] = k.Resolve<ISettings>().HubCertificateFolderPath;
                    })
                    .LifestyleSingleton(),
                Component.For<CertificateMonoStore>()
                    .LifestyleSingleton(),
                Component.For<CertificateMonoBtlsStore>()
                    .LifestyleSingleton(),
                Component.For<CertificateMemoryStore>()
                    .LifestyleSingleton(),
                Component.For<ICerComparer>()
                    .ImplementedBy<CertComparer>()
                    .LifestyleTransient(),
                Component.For<ICertificateConverter>()
                    .ImplementedBy<OpenSslCertConverter>()
                    .LifestyleTransient(),
                Component.For<RealShell>().LifestyleSingleton(),
                Component.For<DebugShell>().LifestyleSingleton(),
                Component.For<RunEnvironment>().Instance(RunEnvironment.Instance).LifestyleSingleton(),
                Component.For<IShell>().UsingFactoryMethod<IShell>(
                    (k, c) =>
                    {
                        // The shell choice is made once, at the first resolve of the IShell
                        // singleton.
                        var environment = k.Resolve<RunEnvironment>();
                        // A Windows host gives DebugShell, as does a POSIX host with a debugger
                        // attached; only a POSIX host without a debugger gives RealShell.
                        // Attaching a debugger after the first resolve changes nothing.
                        if (!environment.IsPosix || System.Diagnostics.Debugger.IsAttached)
                        {
                            return k.Resolve<DebugShell>();
                        }

                        return k.Resolve<RealShell>();

                    }).LifestyleSingleton(),
                Component.For<IFileSystem>().ImplementedBy<FileSystem>().LifestyleSingleton(),
                Component.For<IHost>().ImplementedBy<Host>().LifestyleSingleton(),
                Component.For<Translations>().ImplementedBy<Translations>().LifestyleSingleton(),
                Component.For<ITPHubPPSvcDefaultsEditor>().ImplementedBy<MibeZaPPSvcDefaultsEditor>().LifestyleSingleton(),
                Component.For<IEditor<ResolveConfig>>().ImplementedBy<DebianResolveEditor>().LifestyleSingleton(),
                Component.For<ITaskManager>().ImplementedBy<SimpleTaskManager>().LifestyleSingleton(),
                Component.For<IPrinterCache>().ImplementedBy<Printercache>().LifestyleSingleton(),
                Component.For<IStratodeskSocket>()
                    .UsingFactoryMethod((k, c) =>
                    {
                        // The socket is built by hand from the host and ILogService, so
                        // ILogService must be registered, as LoggerInstaller does, before this
                        // singleton is first resolved.
                        var host = k.Resolve<IHost>();
                        return new StratoSocket(k.Resolve<ILogService>(), host);
                    })
                    .LifestyleSingleton()
            );

            // AsFactory registrations depend on this facility, so it has to be added before the
            // factories below are registered.
            container.AddFacility<TypedFactoryFacility>();

            // The two factory interfaces have no implementation here; Windsor generates proxies
            // whose methods resolve components from the container.
            container.Register(
                Component.For<IAutoAddService>().ImplementedBy<Config.Data.Manager.AutoAddPrinter.AutoAddService>().LifestyleSingleton(),
                Component.For<IServiceManagerFactory>().AsFactory(),
                Component.For<IFindPrinterManagerFactory>().AsFactory());
        }
    }
}
