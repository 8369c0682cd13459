/*
 * Rejects an action before it runs when any bound argument is null or binding left errors. Each
 * null argument adds a "No data was received." error under its parameter name. An invalid model
 * state then sets the response from ToBadRequestResponse, so the action does not execute.
 */
using System.Linq;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Http.ModelBinding;
using DalroTo.BriteLio.Service.Extensions;

namespace DalroTo.BriteLio.Service.Attribute.Filter
{
    public class ValidateModelAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var emptyArguments = actionContext.ActionArguments.Where(argument => argument.Value == null);

            foreach (var argument in emptyArguments)
            {
                actionContext.ModelState.AddModelError(argument.Key, "No data was received.");
            }

            if (!actionContext.ModelState.IsValid)
            {
                actionContext.Response = actionContext.ToBadRequestResponse();
            }
        }
    }
}
