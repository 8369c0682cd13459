/*
 * Registers the backend data-access classes with the dependency-injection container, mapping each
 * interface its consumers ask for to the class that implements it. All but two registrations are
 * transient, so every resolution builds a new instance and no state is shared between callers; the
 * two singletons keep one instance for the container's lifetime. Dependencies are resolved only
 * when a service is requested, so the order of these calls does not matter, except that if the
 * same interface were added twice the later registration would win for a single resolution.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using BriteLio.Config.Data.Backend;
using BriteLio.Config.Data.Backend.Authentication;
using BriteLio.Config.Data.Backend.Certificate;
using BriteLio.Config.Data.Backend.FindPrinter;
using BriteLio.Config.Data.Backend.Logs;
using BriteLio.Config.Data.Backend.Maintenance;
using BriteLio.Config.Data.Backend.Monitoring;
using BriteLio.Config.Data.Backend.Mup;
using BriteLio.Config.Data.Backend.Network;
using BriteLio.Config.Data.Backend.PersonalPrinting;
using BriteLio.Config.Data.Backend.PersonalPrinting.CardReader;
using BriteLio.Config.Data.Backend.PersonalPrinting.Service;
using BriteLio.Config.Data.Backend.Proxy;
using BriteLio.Config.Data.Backend.Service;
using BriteLio.Config.Data.Backend.SNMP;
using BriteLio.Config.Data.Backend.Strato;
using BriteLio.Config.Data.Backend.DalroTo;
using BriteLio.Config.Data.Backend.Time;
using BriteLio.Config.Data.Backend.Token;
using BriteLio.Config.Data.Backend.ezeep;
using BriteLio.Config.Data.Backend.ezeepGateway;
using BriteLio.Service.Infrastructure.Topics.Base;
using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Service.Infrastructure.Topics
{
    /// <summary>
    /// Derives from TopicRegistrationBase and supplies the backend mappings through its Register
    /// override.
    /// </summary>
    public class BackendTopic : TopicRegistrationBase
    {
        /// <summary>
        /// Each call only records an interface-to-class mapping; no backend is constructed until
        /// something resolves it.
        /// </summary>
        public override void Register(
            IServiceCollection services,
            IConfiguration configuration,
            IWebHostEnvironment environment)
        {
            services.AddTransient<IExternalNetworkDataBackend, ExternalNetworkDataBackend>();
            services.AddTransient<IExternResolveDataBackend, ExternResolveDataBackend>();
            services.AddTransient<IExternalInterfacesDataBackend, ExternalInterfacesDataBackend>();
            services.AddTransient<IExternalHostnameDataBackend, ExternalHostnameDataBackend>();
            services.AddTransient<IExternalWlanBackend, ExternalWlanBackend>();
            services.AddTransient<IInternalWlanBackend, InternalWlanBackend>();
            services.AddTransient<IExternTimeDataBackend, ExternTimeDataBackend>();
            services.AddTransient<IExternLogLinesBackend, ExternLogLinesDataBackend>();
            services.AddTransient<IExternalPromtailBackend, ExternalPromtailBackend>();
            services.AddTransient<IExternThnuclntBackend, ExternThnuclntBackend>();
            services.AddTransient<IExternNginxBackend, ExternNginxBackend>();
            services.AddTransient<IExternCertificateBackend, ExternCertificateBackend>();
            services.AddTransient<ICertificatesBackupBackend, CertificatesBackupBackend>();
            services.AddTransient<IExternPPConfigBackend, ExternFollowMeConfigDataBackend>();
            services.AddTransient<IExternPPServiceBackend, ExternTphubppServiceBackend>();
            services.AddTransient<IExternPPRestartBackend, ExternTphubppRestartBackend>();
            services.AddTransient<IExternPpActivityBackend, ExternPpActivityBackend>();
            services.AddTransient<IExternSyslogBackend, ExternSyslogBackend>();
            // ExternalSnmpAgentBackend is also bound to IExternalSnmpAgentBackend further down;
            // because both registrations are transient, each interface yields its own separate
            // instance rather than a shared one.
            services.AddTransient<IExternalDataBackend<SnmpAgentConfig>, ExternalSnmpAgentBackend>();
            services.AddTransient<IExternalSnmpManagerBackend, ExternalSnmpManagerBackend>();
            services.AddTransient<IInternFindPrinterBackend, InternalFindPrinterBackend>();
            services.AddTransient<IFindExternalPrinter, DiscoverExternalPrinter>();
            services.AddTransient<IExternPPServerBackend, ExternPPServerBackend>();
            // Singleton, so one monitoring backend lives for the container's lifetime and any
            // state it holds is shared by every consumer; any transient dependency it takes is
            // created once and kept with it.
            services.AddSingleton<IExternalSnmpMonitoringBackend, ExternalSnmpMonitoringBackend>();
            services.AddTransient<IExternalSnmpAgentBackend, ExternalSnmpAgentBackend>();
            // The class is named by its full namespace so this line binds to the CardReader type
            // whatever other imported namespaces contain.
            services.AddTransient<ICardReaderBackend, BriteLio.Config.Data.Backend.PersonalPrinting.CardReader.CardReaderBackend>();
            services.AddTransient<IExternPcscdBackend, ExternPcscdBackend>();
            // The DalroTo types are written with full names so the compiler does not bind to a
            // like-named type from another imported namespace.
            services.AddTransient<IInternalPrinterBackend, BriteLio.Config.Data.Backend.DalroTo.PrinterBackend>();
            services.AddTransient<IInternDalroToBackend, BriteLio.Config.Data.Backend.DalroTo.DalroToBackend>();
            services.AddTransient<IInternalSnmpAgentBackend, InternalSnmpAgentBackend>();
            services.AddTransient<IInternalSnmpManagerBackend, InternalSnmpManagerBackend>();
            // Both BriteLio and DalroTo certificate namespaces are imported, so the DalroTo type
            // is named in full.
            services.AddTransient<IInternSslConfigBackend, DalroTo.BriteLio.Config.Data.Backend.Certificate.InternSslConfigBackend>();
            services.AddTransient<ITokenDataBackend, TokenDataBackend>();
            services.AddTransient<IInternSecurityDataBackend, SecurityDataBackend>();
            services.AddTransient<IInternalNetworkDataBackend, InternalNetworkDataBackend>();
            services.AddTransient<IInternTimeDataBackend, InternTimeDataBackend>();
            services.AddTransient<IInternMaintenanceDataBackend, MaintenanceDataBackend>();
            // Singleton, so the firmware version information is one shared object, while the
            // parser registered next is transient and gives a new instance per resolution.
            services.AddSingleton<IFirmwareVersionsInfo, FirmwareVersionsInfo>();
            // Named in full, as with the card-reader backend, so the Maintenance implementation is
            // the one bound.
            services.AddTransient<IFirmwareVersionsInfoParser, BriteLio.Config.Data.Backend.Maintenance.FirmwareVersionsInfoParser>();
            services.AddTransient<IInternLogConfigDataBackend, LogConfigDataBackend>();
            services.AddTransient<IInternSystemDataBackend, InternSystemDataBackend>();
            services.AddTransient<IInternStratoBackend, InternStratoBackend>();
            services.AddTransient<IExternStratoBackend, ExternStratoBackend>();
            services.AddTransient<IInternEzeepBackend, InternEzeepBackend>();
            services.AddTransient<INetworkEzeepBackend, EzeepNetworkBackend>();
            services.AddTransient<IMupTokenBackend, MupTokenBackend>();
            services.AddTransient<IMupPrinterRegisterBackend, MupPrinterRegisterBackend>();
            services.AddTransient<IIppProxyBackend, IppProxyBackend>();
            services.AddTransient<ICupsBackend, CupsBackend>();
            services.AddTransient<IMupDriverBackend, MupDriverBackend>();
            services.AddTransient<IInternalPersonalPrintingBackend, InternalPersonalPrintingBackend>();
            services.AddTransient<IExternalEzeepBackend, ExternalEzeepBackend>();
            services.AddTransient<IInternalProxyDataBackend, InternalProxyDataBackend>();
            services.AddTransient<IExternalProxyDataBackend, ExternalProxyDataBackend>();
            services.AddTransient<IEzeepGatewayBackend, EzeepGatewayBackend>();
        }
    }
}
