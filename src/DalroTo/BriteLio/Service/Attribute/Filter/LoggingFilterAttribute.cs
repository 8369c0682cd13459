namespace DalroTo.BriteLio.Service.Attribute.Filter
{
    using System.Net.Http;
    using System.Web.Http.Filters;

    using DalroTo.BriteLio.Common.Logging;

    public class LoggingFilterAttribute : ActionFilterAttribute
    {
        protected readonly ILogHandler Log;
        public LoggingFilterAttribute(ILogService logsvc)
        {
            Log = logsvc.GetHandler(this);
        }

        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            // Logged before the action runs, so every request leaves a start entry even if the
            // action throws. The query is left out: it may carry the session token.
            Log.Write(Action.Started, new { actionContext.Request.Method, RequestUri = actionContext.Request.RequestUri.GetLeftPart(System.UriPartial.Path) });
            base.OnActionExecuting(actionContext);
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            base.OnActionExecuted(actionExecutedContext);
            // Response may be null when the action threw and no response was set yet, so the
            // status code is read null-safely and the exception is logged instead.
            Log.Write(Action.Completed, new
            {
                actionExecutedContext.Request.Method,
                RequestUri = actionExecutedContext.Request.RequestUri.GetLeftPart(System.UriPartial.Path),
                StatusCode = actionExecutedContext.Response?.StatusCode,
                actionExecutedContext.Exception
            });
        }

        enum Action
        {
            Started,
            Completed,
        }
    }
}
