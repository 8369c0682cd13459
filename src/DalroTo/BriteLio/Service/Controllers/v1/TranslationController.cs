/*
 * Serves the list of languages and the translation text for one language, both open without
 * authentication and on any API version. The text is looked up by language together with a theme
 * read from application state.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using DalroTo.BriteLio.Common.Logging;
using DalroTo.BriteLio.Config.Hosting;
using DalroTo.BriteLio.Service.Attribute.Filter;
using DalroTo.BriteLio.Transport.Translation;

namespace DalroTo.BriteLio.Service.Controllers.v1
{
    [ExcludeFromCodeCoverage]
    public class TranslationController : BaseApiController
    {
        private Translations Translations;

        public TranslationController(Translations translations, IHost host, ISettings settings, ILogService logService) : base(host, settings, logService)
        {
            Translations = translations;
        }
        
        [HttpGet]
        [AllowAnonymous]
        [AllowAnyVersion]
        public string[] GetLanguages()
        {
            return Translations.GetLanguages();
        }

        [HttpGet]
        [AllowAnonymous]
        [AllowAnyVersion]
        public HttpResponseMessage GetTranslations([FromUri] string language)
        {
            // The null-conditional chain yields a null device when there is no current context, no
            // application state or no X-THEME entry, and the lookup below still runs with that
            // null.
            var device = HttpContext.Current?.Application?["X-THEME"]?.ToString();
            string translation = Translations.GetTranslations(language, device);

            var response = Request.CreateResponse(HttpStatusCode.OK);
            // The translation string is sent unchanged as a StringContent body rather than passing
            // through the API's result serializer.
            response.Content = new StringContent(translation);          
            
            return response;
        }
    }
}
