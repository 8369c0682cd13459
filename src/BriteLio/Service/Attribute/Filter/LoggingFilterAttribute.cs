/*
 * Logs one line when an MVC action starts and one when it finishes, marked by ==>> and <<==
 * arrows. Each line carries the HTTP method and path, and the closing line adds the response
 * status code and any exception. The handler is obtained once from the injected log service in the
 * constructor.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using BriteLio.Common.Logging;

namespace BriteLio.Service.Attribute.Filter;

/// <summary>
/// Used to log a serviceapi request and how it completed.
/// </summary>
public class LoggingFilterAttribute : ActionFilterAttribute
{
    private readonly ILogHandler Log;

    public LoggingFilterAttribute(ILogService logService)
    {
        Log = logService.GetHandler<LoggingFilterAttribute>(this);
    }

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        PathString url = context.HttpContext.Request.Path;
        string method = context.HttpContext.Request.Method;

        Log.Information($"==>> {method} {url}");

        base.OnActionExecuting(context);
    }

    public override void OnActionExecuted(ActionExecutedContext context)
    {
        // The status code is read before the action result has run, so it shows whatever the
        // response holds at this point.
        base.OnActionExecuted(context);

        string method = context.HttpContext.Request.Method;
        int? statuscode = context.HttpContext.Response?.StatusCode;
        PathString url = context.HttpContext.Request.Path;

        var ex = context.Exception;
        if (ex == null)
        {
            Log.Information($"<<== {method} {statuscode} {url}");
            return;
        }

        // A thrown exception is appended through its ToString text, which includes the stack
        // trace, and is still logged at Information level.
        Log.Information($"<<== {method} {statuscode} {url} {ex}");
    }

    private enum Action
    {
        RequestStarted,
        RequestCompleted,
        RequestFailed
    }
}
