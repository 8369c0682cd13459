/*
 * Blocks an action or controller when the running theme, read from Global.THEME, is in the list
 * given to the attribute. It does this by throwing TphbException with key ERROR_INVALID_THEME for
 * field "general" before the action runs.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc.Filters;
using BriteLio.Common;
using BriteLio.Config;
using BriteLio.Transport.Translation;

namespace BriteLio.Service.Attribute.Filter;

/// <summary>
/// Used to specify a list of restricted themes which should not use this functionality. If an user tries it, an tphb-error is thrown
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class RestrictThemeAttribute : ActionFilterAttribute
{
    private readonly Theme[] _restrictionList;

    public RestrictThemeAttribute(params Theme[] restrictionList)
    {
        // Using the attribute with no themes gives an empty params array, which is rejected when
        // the attribute is constructed.
        if (restrictionList == null || !restrictionList.Any())
            throw new Exception("No theme specified!");
        _restrictionList = restrictionList;
    }

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        if (_restrictionList.Contains(Global.THEME))
            throw new TphbException(TranslationKey.ERROR_INVALID_THEME, "general");
        base.OnActionExecuting(context);
    }

    public override System.Threading.Tasks.Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // MVC uses this async override, and its base calls OnActionExecuting, which repeats the
        // same check; a restricted theme throws here first.
        if (_restrictionList.Contains(Global.THEME))
            throw new TphbException(TranslationKey.ERROR_INVALID_THEME, "general");
        return base.OnActionExecutionAsync(context, next);
    }
}
