/*
 * Turns an exception escaping an MVC action into a bad-request result through
 * ToBadRequestResponse, choosing the payload by exception type. A ValidationException or
 * TphbException passes its message, a CommandException passes its Errors list, and anything else
 * passes the fixed key ERROR_UNEXPECTED_ERROR. Each branch logs a short line naming the case.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Filters;
using BriteLio.Common.Logging;
using BriteLio.Config;
using BriteLio.Service.Extensions;

namespace BriteLio.Service.Attribute.Filter;

public class MibeZaExceptionFilterAttribute : ExceptionFilterAttribute
{
    private readonly ILogHandler _log;

    public MibeZaExceptionFilterAttribute()
    {
        // Without a log service, a NoLogService instance serves as the handler.
        _log = new NoLogService();
    }

    public MibeZaExceptionFilterAttribute(ILogService logService)
    {
        _log = logService.GetHandler(this);
    }
        
    public override async Task OnExceptionAsync(ExceptionContext context)
    {
        await Task.CompletedTask;

        // With no exception there is nothing to translate, so the result is left unset.
        if (context.Exception == null)
        {
            _log.Error("no context found MibeZaExceptionFilterAttribute");
            return;
        }

        if (context.Exception is ValidationException validationException)
        {
            _log.Information("validation Error ValidationException");
            context.Result = context.ToBadRequestResponse(context.Exception, validationException.Message);
        }
        else if (context.Exception is CommandException commandException)
        {
            _log.Information("internal error (CommandException)");
            context.Result = context.ToBadRequestResponse(context.Exception, commandException.Errors);
        }
        else if (context.Exception is TphbException tphbException)
        {
            _log.Information($"internal error (TphbException)");
            context.Result = context.ToBadRequestResponse(context.Exception, tphbException.Message);
        }
        else
        {
            _log.Information($"general error ({context.Exception.GetType()})");
            // The text of an unrecognized exception is not passed on; only the fixed key reaches
            // the response.
            context.Result = context.ToBadRequestResponse(context.Exception, "ERROR_UNEXPECTED_ERROR");
        }
    }
}
