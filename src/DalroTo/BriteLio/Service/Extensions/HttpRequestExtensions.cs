using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System;

namespace DalroTo.BriteLio.Service.Extensions
{
    /// <summary>
    /// Extension methods for the HttpRequestMessage
    /// </summary>
    public static class HttpRequestExtensions
    {
        /// <summary>
        /// Extension methods for the HttpRequestMessage
        /// </summary>
        /// <param name="request"></param>
        /// <param name="endpoint"></param>
        public static HttpResponseMessage CreateRedirectToResponse(this HttpRequestMessage request, string endpoint)
        {
            // 303 See Other makes the client follow the Location header with a GET.
            var responseMessage = request.CreateResponse(HttpStatusCode.SeeOther);
            var baseUrl = request.RequestUri.GetLeftPart(UriPartial.Authority);            
            responseMessage.Headers.Location = new Uri($"{baseUrl}{endpoint}");

            return responseMessage;
        }

        /// <summary>
        /// Extension methods for the HttpRequestMessage
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static async Task<MultipartMemoryStreamProvider> ReadAsMultipartStreamProviderAsync(
            this HttpRequestMessage request)
        {
            // Only multipart/form-data is accepted; any other content type gets 415.
            if (!request.Content.IsMimeMultipartContent("form-data"))
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }
            // Every part is buffered in memory, so upload size is bounded only by available
            // memory.
            return await request.Content.ReadAsMultipartAsync(new MultipartMemoryStreamProvider());
        }
    }
}
