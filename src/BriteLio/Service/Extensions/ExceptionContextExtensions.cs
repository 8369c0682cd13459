using System.ComponentModel.DataAnnotations;
using BriteLio.Config;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace BriteLio.Service.Extensions
{
    public static class ExceptionContextExtensions
    {
        /// <summary>
        /// A 400 whose body names the field ("general" unless the exception names one) and the
        /// error keys, in the shape of a model state error.
        /// </summary>
        public static IActionResult ToBadRequestResponse(this ExceptionContext context, Exception exception, string message)
        {
            return context.ToBadRequestResponse(exception, new[] { message });
        }

        public static IActionResult ToBadRequestResponse(this ExceptionContext context, Exception exception, IEnumerable<string> errors)
        {
            var field = (exception as TphbException)?.Field
                ?? (exception as ValidationException)?.ValidationResult?.MemberNames?.FirstOrDefault()
                ?? "general";
            context.ExceptionHandled = true;
            return new BadRequestObjectResult(new Dictionary<string, string[]> { [field] = errors.ToArray() });
        }
    }
}
