using BriteLio.Common.Hosting;
using BriteLio.Common.Logging;
using BriteLio.Config.Hosting;
using BriteLio.Service.Infrastructure.Topics.Base;

namespace BriteLio.Service.Infrastructure.Topics
{
    /// <summary>
    /// Registers what the other topics leave out: settings, logging, the host and its file system
    /// and shell, translations, the header writer and the background services.
    /// </summary>
    public class PlatformTopic : TopicRegistrationBase
    {
        public override void Register(
            IServiceCollection services,
            IConfiguration configuration,
            IWebHostEnvironment environment)
        {
            var settings = (configuration.GetSection("Settings").Get<Settings>() ?? new Settings()).ResolvePaths(environment.ContentRootPath);
            services.AddSingleton<ISettings>(settings);
            services.AddSingleton<ILogService>(sp => new LogService(sp.GetRequiredService<ILoggerFactory>(), settings.LogFilePath));
            services.AddSingleton<IFileSystem, FileSystem>();
            services.AddSingleton<IShell>(new Shell(settings.DeviceToolsPath));
            services.AddSingleton<IHost, BriteLio.Config.Hosting.Host>();
            var certificateStorePath = settings.CertificateStorePath ?? Path.Combine(settings.DataPath ?? string.Empty, "certificates");
            services.AddSingleton<BriteLio.Common.Certificates.ICertificateLoader>(new BriteLio.Common.Certificates.CertificateLoader(
                new BriteLio.Common.Certificates.CertificateFolderStore(certificateStorePath), Path.Combine(certificateStorePath, "unconfirmed")));
            services.AddTransient<IHeaderWriterMiddleware, HeaderWriter>();
            // One shared table set: TranslationController sets its filter on it.
            services.AddSingleton<BriteLio.Transport.Translation.Translations>();
            services.AddTransient<IMupShellInteractor, MupShellInteractor>();
            services.AddTransient<BriteLio.Config.Data.Backend.Service.IInternServiceDataBackend, BriteLio.Config.Data.Backend.Service.InternServiceDataBackend>();
            // One automatic adding service for the whole application: it keeps its background loop.
            services.AddSingleton<BriteLio.Config.Data.Manager.AutoAddPrinter.IAutoAddService, BriteLio.Config.Data.Manager.AutoAddPrinter.AutoAddService>();
            // SystemController takes the cache service by its class: the same instance runs as hosted service.
            services.AddSingleton<BriteLio.Service.Services.FirmwareVersionsCacheService>();
            services.AddHostedService(sp => sp.GetRequiredService<BriteLio.Service.Services.FirmwareVersionsCacheService>());
            services.AddHostedService<BriteLio.Service.Services.WlanService>();
        }
    }
}
