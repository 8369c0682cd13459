/*
 * Registers three filter classes with the container under their own concrete types, so each can be
 * resolved by its class name, with a new instance per resolution.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Service.Infrastructure.Topics.Base;

namespace BriteLio.Service.Infrastructure.Topics
{
    public class FilterTopic : TopicRegistrationBase
    {
        public override void Register(
            IServiceCollection services,
            IConfiguration configuration,
            IWebHostEnvironment environment)
        {
            services.AddTransient<VersionAuthorizationFilter>();
            services.AddTransient<LoggingFilterAttribute>();
            services.AddTransient<MibeZaExceptionFilterAttribute>();
        }
    }
}
