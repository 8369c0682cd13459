using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using BriteLio.Common.Extension;
using BriteLio.Mup.ResponseConstants;
using BriteLio.Service.Utils;

namespace BriteLio.Service.Attribute.Filter
{
    /// <summary>
    /// Can sit on a controller or a single action. As a resource filter, it runs before model
    /// binding, so no action arguments exist yet.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class VersionAuthorizationFilter : System.Attribute, IAsyncResourceFilter
    {
        public Task OnResourceExecutionAsync(ResourceExecutingContext context, ResourceExecutionDelegate next)
        {
            return Task.CompletedTask;
        }
    }
}
