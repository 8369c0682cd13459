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
            services.AddSingleton<IHost, Host>();
            services.AddTransient<IHeaderWriterMiddleware, HeaderWriter>();
        }
    }
}
