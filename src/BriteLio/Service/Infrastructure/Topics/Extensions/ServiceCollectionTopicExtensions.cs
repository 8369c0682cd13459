/*
 * Finds every topic registration class and runs its Register against the service collection.
 */
using BriteLio.Service.Infrastructure.Topics.Base;

namespace BriteLio.Service.Infrastructure.Topics.Extensions
{
    public static class ServiceCollectionTopicExtensions
    {
        /// <summary>
        /// Creates every topic of this assembly and lets it register its services.
        /// </summary>
        public static IServiceCollection RegisterTopics(this IServiceCollection services, IConfiguration configuration, IWebHostEnvironment environment)
        {
            // Only the assembly holding TopicRegistrationBase is scanned, and abstract types are
            // skipped.
            var topics = typeof(TopicRegistrationBase).Assembly.GetTypes()
                .Where(type => !type.IsAbstract && typeof(TopicRegistrationBase).IsAssignableFrom(type));
            // Activator needs a public parameterless constructor; a topic without one throws and
            // stops the remaining registrations.
            foreach (var topic in topics)
                ((TopicRegistrationBase)Activator.CreateInstance(topic)).Register(services, configuration, environment);
            return services;
        }
    }
}
