/*
 * Binds each backend service interface to one implementing class in a Castle Windsor container, so
 * managers and other consumers that ask for a backend by interface receive an instance built by
 * the container. Most services are closed generic interfaces keyed by a configuration model type,
 * in Intern and Extern forms, alongside non-generic Extern interfaces. Every binding is transient
 * except the SNMP monitoring backend, which is a singleton. Windsor calls Install when the
 * installer is handed to the container's Install method, and the class itself keeps no state.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using DalroTo.BriteLio.Config.Data.Backend;
using DalroTo.BriteLio.Config.Data.Backend.Authentication;
using DalroTo.BriteLio.Config.Data.Backend.Certificate;
using DalroTo.BriteLio.Config.Data.Backend.Logs;
using DalroTo.BriteLio.Config.Data.Backend.Maintenance;
using DalroTo.BriteLio.Config.Data.Backend.Network;
using DalroTo.BriteLio.Config.Data.Backend.PersonalPrinting;
using DalroTo.BriteLio.Config.Data.Backend.Service;
using DalroTo.BriteLio.Config.Data.Backend.SNMP;
using DalroTo.BriteLio.Config.Data.Backend.Token;
using DalroTo.BriteLio.Config.Data.Backend.DalroTo;
using DalroTo.BriteLio.Config.Data.Backend.Time;
using DalroTo.BriteLio.Config.Data.Manager;
using DalroTo.BriteLio.Transport.Models.Authentication;
using DalroTo.BriteLio.Transport.Models.Maintenance;
using DalroTo.BriteLio.Transport.Models.Network;
using DalroTo.BriteLio.Transport.Models.Service;
using DalroTo.BriteLio.Transport.Models.SNMP;
using DalroTo.BriteLio.Transport.Models.Time;
using MaintenanceConfig = DalroTo.BriteLio.Transport.Models.Maintenance.LogConfig;
using Ssl = DalroTo.BriteLio.Transport.Models.Certificate.SslConfig;


namespace DalroTo.BriteLio.Service.Infrastructure
{

    public class BackendInstaller : IWindsorInstaller
    {
        /// <summary>
        /// Windsor resolves the first binding registered for a service, so adding another
        /// implementation for an interface already bound below would not replace the one here.
        /// </summary>
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Transient means the container builds a new instance on every resolve, so no data
            // held by a backend object is shared between consumers.
            container.Register(Component.For<IInternDataBackend<PrinterConfig>>()
                .ImplementedBy<PrinterBackend>().LifestyleTransient());

            container.Register(Component.For<IInternDataBackend<DalroToConfig>>()
                .ImplementedBy<DalroToBackend>().LifestyleTransient());

            // The key is IInternDataBackend closed over the certificate transport model SslConfig,
            // aliased Ssl above; a request for the same generic interface with any other SslConfig
            // type would not match this binding.
            container.Register(Component.For<IInternDataBackend<Ssl>>()
                .ImplementedBy<InternSslConfigBackend>().LifestyleTransient());

            container.Register(Component.For<IInternDataBackend<TokenConfig>>()
                .ImplementedBy<TokenDataBackend>().LifestyleTransient());

            container.Register(Component.For<IInternDataBackend<SecurityConfig>>()
                .ImplementedBy<SecurityDataBackend>().LifestyleTransient());

            container.Register(Component.For<IInternDataBackend<NetworkConfig>>()
                .ImplementedBy<InternNetworkDataBackend>().LifestyleTransient());

            container.Register(Component.For<IInternDataBackend<TimeConfig>>()
                .ImplementedBy<InternTimeDataBackend>().LifestyleTransient());

            container.Register(Component.For<IInternDataBackend<SystemStatus>>()
                .ImplementedBy<MaintenanceDataBackend>().LifestyleTransient());

            // MaintenanceConfig is an alias for the maintenance transport model LogConfig, so a
            // consumer must ask for IInternDataBackend of that LogConfig type to get
            // LogConfigDataBackend.
            container.Register(Component.For<IInternDataBackend<MaintenanceConfig>>()
                .ImplementedBy<LogConfigDataBackend>().LifestyleTransient());

            container.Register(Component.For<IExternNetworkDataBackend>()
                .ImplementedBy<ExternNetworkDataBackend>().LifestyleTransient());

            container.Register(Component.For<IExternResolveDataBackend>()
                .ImplementedBy<ExternResolveDataBackend>().LifestyleTransient());

            container.Register(Component.For<IExternInterfacesDataBackend>()
                .ImplementedBy<ExternInterfacesDataBackend>().LifestyleTransient());

            container.Register(Component.For<IExternHostnameDataBackend>()
                .ImplementedBy<ExternHostnameDataBackend>().LifestyleTransient());

            // TimeConfig has both an Intern binding above and this Extern binding; they are
            // separate services, and a consumer picks one by the interface it requests.
            container.Register(Component.For<IExternDataBackend<TimeConfig>>()
                .ImplementedBy<ExternTimeDataBackend>().LifestyleTransient());

            container.Register(Component.For<IExternLogLinesBackend>()
                .ImplementedBy<ExternLogLinesDataBackend>().LifestyleTransient());

            container.Register(Component.For<IExternThnuclntBackend>()
                .ImplementedBy<ExternThnuclntBackend>().LifestyleTransient());

            container.Register(Component.For<IExternNginxBackend>()
                .ImplementedBy<ExternNginxBackend>().LifestyleTransient());

            container.Register(Component.For<IExternCertificateBackend>()
                .ImplementedBy<ExternCertificateBackend>().LifestyleTransient());

            container.Register(Component.For<ICertificatesBackupBackend>()
                .ImplementedBy<CertificatesBackupBackend>().LifestyleTransient());

            container.Register(Component.For<IExternPPConfigBackend>()
                .ImplementedBy<ExternFollowMeConfigDataBackend>().LifestyleTransient());

            container.Register(Component.For<IExternPPServiceBackend>()
                .ImplementedBy<ExternTphubppServiceBackend>().LifestyleTransient());

            container.Register(Component.For<IExternPPRestartBackend>()
                .ImplementedBy<ExternTphubppRestartBackend>().LifestyleTransient());

            container.Register(Component.For<IExternPPActivityBackend>()
                .ImplementedBy<ExternPPActivityBackend>().LifestyleTransient());

            container.Register(Component.For<IExternSyslogBackend>()
                .ImplementedBy<ExternSyslogBackend>().LifestyleTransient());

            // Registered under IDataBackend rather than IInternDataBackend, so it is only found by
            // consumers that depend on IDataBackend of SystemConfig.
            container.Register(Component.For<IDataBackend<SystemConfig>>()
                .ImplementedBy<InternSystemDataBackend>().LifestyleTransient());

            container.Register(Component.For<IExternWPADataBackend>()
               .ImplementedBy<ExternWPADataBackend>().LifestyleTransient());

            container.Register(Component.For<IInternDataBackend<SnmpAgentConfig>>()
                .ImplementedBy<InternalSnmpAgentBackend>().LifestyleTransient());

            container.Register(Component.For<IExternDataBackend<SnmpAgentConfig>>()
                .ImplementedBy<ExternalSnmpAgentBackend>().LifestyleTransient());

            container.Register(Component.For<IInternDataBackend<SnmpGlobalConfig>>()
                .ImplementedBy<InternalSnmpManagerBackend>().LifestyleTransient());

            // The only singleton here: one instance is created on first resolve and shared by
            // every consumer for the container's lifetime, so any state it keeps persists across
            // requests and callers.
            container.Register(Component.For<IExternalSnmpMonitoringBackend>()
                .ImplementedBy<ExternalSnmpMonitoringBackend>().LifestyleSingleton());
        }
    }
}
