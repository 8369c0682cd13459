/*
 * Configures the ASP.NET Core host. ConfigureServices calls RegisterTopics and registers MVC
 * controllers with JSON, XML and HTML output, API versioning and a HubToken authentication scheme.
 * Configure then builds the request pipeline: routing, authentication, authorization, header
 * middleware, conventional controller routes and static file areas. It finishes with a series of
 * start-up calls on the application builder. The host calls ConfigureServices before Configure.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.FileProviders;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Service.Authentication;
using BriteLio.Service.Infrastructure.Topics.Extensions;
using BriteLio.Service.Validation;
using System.IO;
using BriteLio.Service.Extensions;

namespace BriteLio.Service
{
    public class Startup
    {
        public Startup(IConfiguration configuration, IWebHostEnvironment environment)
        {
            Configuration = configuration;
            WebHostEnvironment = environment;
        }

        private IConfiguration Configuration { get; }
        private IWebHostEnvironment WebHostEnvironment { get; }


        public void ConfigureServices(IServiceCollection services)
        {
            services.RegisterTopics(Configuration, WebHostEnvironment);

            // WebApi Services with authentcation/authorization
            services.
                AddControllers(opt =>
                {
                    opt.RespectBrowserAcceptHeader = true;

                    opt.OutputFormatters.Add(new NewtonsoftJsonOutputFormatter(new Newtonsoft.Json.JsonSerializerSettings(), System.Buffers.ArrayPool<char>.Shared, opt));
                    opt.OutputFormatters.Add(new XmlSerializerOutputFormatter());
                    // These are appended after the built-in formatters, so content negotiation
                    // tries them only after those for the same media type.
                    opt.OutputFormatters.Add(new HtmlOutputFormatter());

                    opt.Filters.Add<LoggingFilterAttribute>();
                    // The logging filter is created by type with constructor injection, whereas
                    // the exception filter is one instance shared by all requests.
                    opt.Filters.Add(new MibeZaExceptionFilterAttribute());

                    // Adds a default 1000-character StringLength limit to public string properties
                    // of ModelBase types that carry no length attribute of their own.
                    opt.ModelMetadataDetailsProviders.Add(new ModelBaseMaxStringLengthValidationProvider());
                })
                .AddNewtonsoftJson(o =>
                {
                    // Default is false.
                    // Set to true for better information about deserialization problems. Consider this compared to an attack vector.
                    o.AllowInputFormatterExceptionMessages = false;
                });

            services.AddApiVersioning(o =>
                {
                    o.ReportApiVersions = true;
                    // Requests without a version are treated as 1.0, and responses list the
                    // supported versions in headers.
                    o.AssumeDefaultVersionWhenUnspecified = true;
                    o.DefaultApiVersion = new Microsoft.AspNetCore.Mvc.ApiVersion(1, 0);
                });
            // Authentication: To allow HubToken based clients to access hub data.
            services.
                AddAuthentication(HubTokenHandler.AuthScheme)
                .AddScheme<AuthenticationSchemeOptions, HubTokenHandler>(HubTokenHandler.AuthScheme, opt => new AuthenticationSchemeOptions());
        }


        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            app.SetGlobals();
            var v = GetType().Assembly.GetName().Version;

            if (env.IsDevelopment()) app.UseDeveloperExceptionPage();
            // Routing picks the endpoint before authentication and authorization run, and the
            // header middleware sees each request after authorization and before the endpoint
            // executes.
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseHeaderWriterMiddleware();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllerRoute("index", "/", new { controller = "App", action = "Index" });
                endpoints.MapControllerRoute("api", "api/v{apiVersion}/{controller=App}/{action=Index}/{id?}");
                endpoints.MapControllerRoute("ForTestAndHub1Compatibility", "api/{controller=App}/{action=Index}/{id?}");
                // Both version segments are restricted to digits and dots, as in
                // UI/2.1/api/v1/{controller}/{action}.
                endpoints.MapControllerRoute("UIVersionFlexible", "UI/{uiVersion}/api/v{apiVersion}/{controller=App}/{action=Index}/{id?}",
                    constraints: new
                    {
                        uiVersion = "[\\d\\.]+",
                        apiVersion = "[\\d\\.]*",
                    });
            });
            // Registered after UseEndpoints, so static files are served only for requests that no
            // route matched.
            app.UseStaticFiles(new StaticFileOptions()
            {
                FileProvider = new PhysicalFileProvider(Path.Combine(env.ContentRootPath, "wwwroot")),
                RequestPath = "/UI/" + v,
            });
            app.UseFileServer();
            // Serve unknown static file types.
            if (File.Exists(Path.Combine(env.ContentRootPath, "MibeZaFinder", "MibeZaFinder.exe")))
                app.UseStaticFiles(new StaticFileOptions()
                {
                    ServeUnknownFileTypes = true,
                    FileProvider = new PhysicalFileProvider(Path.Combine(env.ContentRootPath, "MibeZaFinder")),
                    RequestPath = "/MibeZaFinder",
                });

            // Checked once at start-up: the folder is exposed only if this file existed then, and
            // files of unknown types are served too.
            if (File.Exists(Path.Combine(env.ContentRootPath, "PowerShell", "MibeZaPS.dll")))
                app.UseStaticFiles(new StaticFileOptions()
                {
                    ServeUnknownFileTypes = true,
                    FileProvider = new PhysicalFileProvider(Path.Combine(env.ContentRootPath, "PowerShell")),
                    RequestPath = "/PowerShell",
                });

            // Service Globals.
            app.SetRebootDone();
            // These calls run once, in this order, while Configure executes after the pipeline is
            // set up.
            app.SetStartService();
            app.SnmpProxy();
            app.MigrateUsbPorts();
            app.StartAutoAdd();
            app.StartMup();
        }
    }
}
