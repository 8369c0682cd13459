/*
 * Turns null action arguments into model errors and, when model state is invalid, ends the request
 * with a 400 response instead of running the action.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc;

namespace BriteLio.Service.Attribute.Filter
{
    public class ValidateModelAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var arguments = context.ActionArguments;
            foreach (var argument in arguments.Where(argument => argument.Value == null))
            {
                context.ModelState.AddModelError(argument.Key, "No data was received.");
            }
            // This also catches binding or validation errors recorded before this filter ran.
            if (!context.ModelState.IsValid)
            {
                context.Result = new BadRequestObjectResult(context.ModelState);
            }
        }
    }
}
