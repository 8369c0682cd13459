/*
 * Registers the service's configuration backends with a Castle Windsor container. Install adds the
 * internal backends first, then the external ones, each as an interface mapped to its
 * implementation. Most are transient, so each resolve builds a new instance. The ezeep network
 * backend and the SNMP monitoring components are singletons, shared for the container's life. The
 * SNMP monitoring interface goes through a factory that picks the real or mock implementation by
 * host platform. The using aliases pin the certificate types to the Certificate namespace, because
 * alias directives win over names imported by namespace.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using DalroTo.BriteLio.Common.Hosting;
using DalroTo.BriteLio.Config.Data;
using DalroTo.BriteLio.Config.Data.Backend.Authentication;
using DalroTo.BriteLio.Config.Data.Backend.Certificate;
using DalroTo.BriteLio.Config.Data.Backend.DiscoverPrinter;
using DalroTo.BriteLio.Config.Data.Backend.DiscoverPrintersDiscoverPrinter;
using DalroTo.BriteLio.Config.Data.Backend.Logs;
using DalroTo.BriteLio.Config.Data.Backend.Maintenance;
using DalroTo.BriteLio.Config.Data.Backend.Monitoring;
using DalroTo.BriteLio.Config.Data.Backend.Network;
using DalroTo.BriteLio.Config.Data.Backend.PersonalPrinting.Activity;
using DalroTo.BriteLio.Config.Data.Backend.PersonalPrinting.CardReader;
using DalroTo.BriteLio.Config.Data.Backend.PersonalPrinting.ServerCheck;
using DalroTo.BriteLio.Config.Data.Backend.PersonalPrinting.Service;
using DalroTo.BriteLio.Config.Data.Backend.Proxy;
using DalroTo.BriteLio.Config.Data.Backend.Service;
using DalroTo.BriteLio.Config.Data.Backend.SNMP;
using DalroTo.BriteLio.Config.Data.Backend.Strato;
using DalroTo.BriteLio.Config.Data.Backend.DalroTo;
using DalroTo.BriteLio.Config.Data.Backend.Time;
using DalroTo.BriteLio.Config.Data.Backend.Token;
using DalroTo.BriteLio.Config.Data.Backend.ezeep;
using DalroTo.BriteLio.Config.Data.Backend.ezeepGateway;

using ExternCertificateBackend = DalroTo.BriteLio.Config.Data.Backend.Certificate.ExternCertificateBackend;
using ICertificatesBackupBackend = DalroTo.BriteLio.Config.Data.Backend.Certificate.ICertificatesBackupBackend;
using CertificatesBackupBackend = DalroTo.BriteLio.Config.Data.Backend.Certificate.CertificatesBackupBackend;

namespace DalroTo.BriteLio.Service.Infrastructure.Installer
{
	/// <summary>
	/// The installer holds no state. Running it twice on one container would register every
	/// component again, and Windsor rejects a second component with the same default name, which is
	/// the implementation type's full name.
	/// </summary>
	public class BackendInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, IConfigurationStore store)
		{
			// Registration only records components and builds nothing until a resolve. The
			// internal-then-external order therefore does not limit which dependencies can be
			// satisfied, and no service here appears in both groups.
			RegisterInternBackends(container);
			RegisterExternBackends(container);
		}

		/// <summary>
		/// Holds the external-system backends and the singleton SNMP monitoring setup. Adding a
		/// backend means adding one more Component entry to this single Register call.
		/// </summary>
		private static void RegisterExternBackends(IWindsorContainer container)
		{
			// ImplementedBy's generic constraint requires each implementation to implement its
			// service interface, so a mismatch fails at compile time. With LifestyleTransient,
			// every resolve or constructor injection gets its own new instance.
			container.Register(Component.For<IExternNetworkDataBackend>().ImplementedBy<ExternNetworkDataBackend>().LifestyleTransient(),
				Component.For<IExternResolveDataBackend>().ImplementedBy<ExternResolveDataBackend>().LifestyleTransient(),
				Component.For<IExternInterfacesDataBackend>().ImplementedBy<ExternInterfacesDataBackend>().LifestyleTransient(),
				Component.For<IExternDhcpDataBackend>().ImplementedBy<ExternDhcpDataBackend>().LifestyleTransient(),
				Component.For<IExternHostnameDataBackend>().ImplementedBy<ExternHostnameDataBackend>().LifestyleTransient(),
				Component.For<IExternTimeDataBackend>().ImplementedBy<ExternTimeDataBackend>().LifestyleTransient(),
				Component.For<IExternLogLinesBackend>().ImplementedBy<ExternLogLinesDataBackend>().LifestyleTransient(),
				Component.For<IExternThnuclntBackend>().ImplementedBy<ExternThnuclntBackend>().LifestyleTransient(),
				Component.For<IExternNginxBackend>().ImplementedBy<ExternNginxBackend>().LifestyleTransient(),
				Component.For<IExternCertificateBackend>().ImplementedBy<ExternCertificateBackend>().LifestyleTransient(),
				Component.For<ICertificatesBackupBackend>().ImplementedBy<CertificatesBackupBackend>().LifestyleTransient(),
				Component.For<IExternPPConfigBackend>().ImplementedBy<ExternFollowMeConfigDataBackend>().LifestyleTransient(),
				Component.For<IExternPPServiceBackend>().ImplementedBy<ExternTphubppServiceBackend>().LifestyleTransient(),
				Component.For<IExternPPRestartBackend>().ImplementedBy<ExternTphubppRestartBackend>().LifestyleTransient(),
				Component.For<IExternPpActivityBackend>().ImplementedBy<ExternPpActivityBackend>().LifestyleTransient(),
				Component.For<IExternSyslogBackend>().ImplementedBy<ExternSyslogBackend>().LifestyleTransient(),
				Component.For<IExternWPADataBackend>().ImplementedBy<ExternWPADataBackend>().LifestyleTransient(),
				Component.For<IExternalSnmpAgentBackend>().ImplementedBy<ExternalSnmpAgentBackend>().LifestyleTransient(),
				Component.For<IInternFindPrinterBackend>().ImplementedBy<InternalFindPrinterBackend>().LifestyleTransient(),
				Component.For<IExternFindPrinter>().ImplementedBy<ExternFindPrinter>().LifestyleTransient(),
				Component.For<IExternPPServerBackend>().ImplementedBy<ExternPPServerBackend>().LifestyleTransient(),
				Component.For<ICardReaderBackend>().ImplementedBy<CardReaderBackend>().LifestyleTransient(),
				Component.For<IExternPcscdBackend>().ImplementedBy<ExternPcscdBackend>().LifestyleTransient(),
				Component.For<IExternStratoBackend>().ImplementedBy<ExternStratoBackend>().LifestyleTransient(),
				Component.For<IExternalEzeepBackend>().ImplementedBy<ExternalEzeepBackend>().LifestyleTransient(),
				Component.For<IEzeepGatewayBackend>().ImplementedBy<EzeepGatewayBackend>().LifestyleTransient(),
				Component.For<INetworkEzeepBackend>().ImplementedBy<EzeepNetworkBackend>().LifestyleSingleton(),
				// monitoring
				Component.For<ExternalSnmpMonitoringBackend>().LifestyleSingleton(),
				Component.For<ExternalSnmpMonitoringBackendMock>().LifestyleSingleton(),
				Component.For<IExternalProxyDataBackend>().ImplementedBy<ExternalProxyDataBackend>().LifestyleTransient(),
				Component.For<IExternalSnmpMonitoringBackend>().UsingFactoryMethod(k =>
				{
					// This runs once, on the first resolve of the interface, because the
					// registration is a singleton; RunEnvironment must be resolvable at that
					// point. On a host where IsPosix is true it returns
					// ExternalSnmpMonitoringBackend, otherwise the mock. Both concrete types are
					// singletons, so the interface shares its instance with anything that resolves
					// that concrete class directly.
					IExternalSnmpMonitoringBackend externalMonitoring = (k.Resolve<RunEnvironment>().IsPosix) ? k.Resolve<ExternalSnmpMonitoringBackend>() : k.Resolve<ExternalSnmpMonitoringBackendMock>();
					return externalMonitoring;
				}
				).LifestyleSingleton()
			);
		}

		private static void RegisterInternBackends(IWindsorContainer container)
		{
			// All internal backends are transient, so any state one keeps lasts only as long as
			// the object a caller resolved.
			container.Register(Component.For<IInternPrinterBackend>().ImplementedBy<PrinterBackend>().LifestyleTransient(),
				Component.For<IInternDalroToBackend>().ImplementedBy<DalroToBackend>().LifestyleTransient(),
				Component.For<IInternalSnmpAgentBackend>().ImplementedBy<InternalSnmpAgentBackend>().LifestyleTransient(),
				Component.For<IInternalSnmpManagerBackend>().ImplementedBy<InternalSnmpManagerBackend>().LifestyleTransient(),
				Component.For<IInternSslConfigBackend>().ImplementedBy<InternSslConfigBackend>().LifestyleTransient(),
				Component.For<ITokenDataBackend>().ImplementedBy<TokenDataBackend>().LifestyleTransient(),
				Component.For<IInternSecurityDataBackend>().ImplementedBy<SecurityDataBackend>().LifestyleTransient(),
				Component.For<IInternNetworkDataBackend>().ImplementedBy<InternNetworkDataBackend>().LifestyleTransient(),
				Component.For<IInternTimeDataBackend>().ImplementedBy<InternTimeDataBackend>().LifestyleTransient(),
				Component.For<IInternMaintenanceDataBackend>().ImplementedBy<MaintenanceDataBackend>().LifestyleTransient(),
				Component.For<IInternLogConfigDataBackend>().ImplementedBy<LogConfigDataBackend>().LifestyleTransient(),
				Component.For<IInternSystemDataBackend>().ImplementedBy<InternSystemDataBackend>().LifestyleTransient(),
				Component.For<IInternStratoBackend>().ImplementedBy<InternStratoBackend>().LifestyleTransient(),
				Component.For<IInternalPersonalPrintingBackend>().ImplementedBy<InternalPersonalPrintingBackend>().LifestyleTransient(),
				Component.For<IInternalProxyDataBackend>().ImplementedBy<InternalProxyDataBackend>().LifestyleTransient()
			);
		}
	}
}
