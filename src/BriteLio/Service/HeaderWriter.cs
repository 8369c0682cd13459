/*
 * Middleware that awaits the next pipeline step for each request and adds no work of its own
 * before or after it.
 */
using BriteLio.Common.Logging;

namespace BriteLio.Service
{
    public class HeaderWriter : IHeaderWriterMiddleware
    {
        public HeaderWriter(ILogService logService)
        {
        }

        public async Task InvokeAsync(Microsoft.AspNetCore.Http.HttpContext context, Microsoft.AspNetCore.Http.RequestDelegate next)
        {
            await next(context);
        }
    }
}
