/*
 * Turns exceptions escaping a Web API action into HTTP responses and logs which branch was taken.
 * ValidationException and CommandException become the response built by ToBadRequestResponse,
 * carrying the exception message or its Errors. TphbException gets the same kind of response with
 * its status forced to 500. Any other exception gets the fixed key ERROR_UNEXPECTED_ERROR. A
 * missing context or exception is only logged and leaves the response untouched.
 */
namespace DalroTo.BriteLio.Service.Attribute.Filter
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Net;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using DalroTo.BriteLio.Common.Logging;
    using DalroTo.BriteLio.Config;
    using DalroTo.BriteLio.Service.Extensions;

    public class MibeZaExceptionFilterAttribute : ExceptionFilterAttribute
    {
        private readonly ILogHandler _log;

        public MibeZaExceptionFilterAttribute(ILogService logService)
        {
            _log = logService.GetHandler<MibeZaExceptionFilterAttribute>(this);
        }

        public override void OnException(HttpActionExecutedContext context)
        {
            // With no context or no exception there is nothing to map, so no response is set.
            if (context?.Exception == null)
            {
                _log.Write(L.Error, "no context found " + nameof(MibeZaExceptionFilterAttribute) + ":27");
                return;
            }
            var validationException = context.Exception as ValidationException;
            var tphbException = context.Exception as TphbException;
            var commandException = context.Exception as CommandException;
            // The checks run in this order, so an exception that matches more than one cast takes
            // the first matching branch.
            if (validationException != null)
            {
                _log.Write(L.ToBadRequestResponse, string.Format("validation Error {0}",nameof(ValidationException)));
                context.Response = context.ActionContext.ToBadRequestResponse(context.Exception, validationException.Message);
            }
            else if (commandException != null)
            {
                _log.Write(L.ToBadRequestResponse, string.Format("internal error ({0})", nameof(CommandException)));
                context.Response = context.ActionContext.ToBadRequestResponse(context.Exception, commandException.Errors);

            }
            else if (tphbException != null)
            {
                _log.Write(L.ToBadRequestResponse, string.Format("internal error ({0})", nameof(TphbException)));
                context.Response = context.ActionContext.ToBadRequestResponse(context.Exception, tphbException.Message);
                // Overwrites the status of the built response so this error reports as 500
                // Internal Server Error.
                context.Response.StatusCode = HttpStatusCode.InternalServerError;
            }
            else
            {
                // Unknown exceptions are logged only by their type name.
                _log.Write(L.ToBadRequestResponse, string.Format("general error ({0})", context?.Exception?.GetType()));

                context.Response = context.ActionContext.ToBadRequestResponse(context.Exception, "ERROR_UNEXPECTED_ERROR");
            }
        }

        enum L
        {
            Error,
            ToBadRequestResponse,
        }
    }
}
