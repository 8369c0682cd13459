/*
 * Contract for components that add their services to the dependency injection container, using the
 * app configuration and the hosting environment.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BriteLio.Service.Infrastructure.Topics.Interfaces
{
    public interface IServiceTopicRegistration
    {
        void Register(IServiceCollection services, IConfiguration configuration, IWebHostEnvironment environment);
    }
}
