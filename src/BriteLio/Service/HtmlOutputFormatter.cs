/*
 * Output formatter that lets MVC write string results as text/html, besides the media types the
 * base string formatter already handles.
 */
using Microsoft.AspNetCore.Mvc.Formatters;

namespace BriteLio.Service
{
    public class HtmlOutputFormatter : StringOutputFormatter
    {
        public HtmlOutputFormatter()
            : base()
        {
            SupportedMediaTypes.Add("text/html");
        }
    }
}
