/*
 * Serves the list of languages and a plain-text translation table for one language, both taken
 * from the injected Translations object, without authentication and regardless of app version. The
 * constructor installs a filter on that object that fills placeholders in selected entries with
 * settings values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BriteLio.Common.Logging;
using BriteLio.Config.Hosting;
using BriteLio.Service.Attribute.Filter;
using BriteLio.Transport.Translation;

namespace BriteLio.Service.Controllers.v1;

/// <summary>
/// The web-api controller for localized strings/translations.
/// </summary>
[ExcludeFromCodeCoverage] // tested
public class TranslationController : BaseApiController
{
    private Translations Translations;

    public TranslationController(Translations translations, IHost host, ISettings settings,
        ILogService logService) : base(host, settings, logService)
    {
        Translations = translations;
        // Assigning replaces any filter already set on the injected instance; Translations decides
        // when to call it, and the filter edits the dictionary it is given in place.
        Translations.TranslationFilter = translationDict => { FormatTranslations(translationDict); };
    }

    /// <summary>
    /// Returns a list of languages with translations.
    /// </summary>
    [HttpGet]
    [AllowAnonymous]
    [AllowAnyVersion]
    public string[] GetLanguages()
    {
        return Translations.Languages;
    }

    /// <summary>
    /// Returns a list of translated strings (translation table) for a language.
    /// </summary>
    [HttpGet]
    [Produces("text/plain")]
    [AllowAnonymous]
    [AllowAnyVersion]
    public async Task<string> GetTranslations(string language)
    {
        await Task.CompletedTask;
        return Translations.GetTranslations(language);
    }

    #region helper methods

    private void FormatTranslations(Dictionary<string, string> translationDict)
    {
        // If WLAN_AP_HINT_2 reads "Open for {0} minutes" and the setting is 15, the entry becomes
        // "Open for 15 minutes".
        FormatTranslation(translationDict, "WLAN_AP_HINT_2", Settings.WlanAccessPointLifetimeMinutes);
    }

    private void FormatTranslation(Dictionary<string, string> translationDict, string translationKey,
        params object[] formatArgs)
    {
        if (translationDict.ContainsKey(translationKey))
        {
            try
            {
                // A malformed format string, such as one referencing {1} with only one argument,
                // throws FormatException; the entry then keeps its unformatted text and an error
                // is logged.
                translationDict[translationKey] = String.Format(translationDict[translationKey], formatArgs);
            }
            catch (FormatException)
            {
                Log.Error($"Cannot format translation: Error in format string for translation key '{translationKey}'.");
            }
        }
        else
        {
            Log.Error($"Cannot format translation: Translation key '{translationKey}' was not found.");
        }
    }

    #endregion
}
