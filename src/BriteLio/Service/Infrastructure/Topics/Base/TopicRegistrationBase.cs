/*
 * RegisterTopics creates concrete subclasses by reflection, so each needs a parameterless
 * constructor.
 */
using BriteLio.Service.Infrastructure.Topics.Interfaces;

namespace BriteLio.Service.Infrastructure.Topics.Base
{
    public abstract class TopicRegistrationBase : IServiceTopicRegistration
    {
        public abstract void Register(IServiceCollection services, IConfiguration configuration, IWebHostEnvironment environment);
    }
}
