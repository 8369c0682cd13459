using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Routing;

namespace DalroTo.BriteLio.Service.Extensions
{
    /// <summary>
    /// Custom controller selector which extends the default to support
    /// namespaces in a web api project.
    /// If multiple versions of an Api are available, each controller
    /// should be placed into a different namespace which is named like
    /// the version!
    /// </summary>
    public class NamespaceHttpControllerSelector : IHttpControllerSelector
    {
        /// <summary>
        /// Custom controller selector which extends the default to support
        /// namespaces in a web api project.
        /// If multiple versions of an Api are available, each controller
        /// should be placed into a different namespace which is named like
        /// the version!
        /// </summary>
        /// <param name="config"></param>
        /// <param name="currentVersion"></param>
        /// <param name="versionKey"></param>
        /// <param name="controllerKey"></param>
        public NamespaceHttpControllerSelector(
            HttpConfiguration config, 
            string currentVersion = "v1",
            string versionKey = "version",
            string controllerKey = "controller")
        {
            Configuration = config;
            VersionKey = versionKey;
            ControllerKey = controllerKey;
            CurrentVersion = currentVersion;

            // This ignores case, like the dictionary keys, so "V1.Printers" and "v1.printers"
            // count as the same duplicate.
            Duplicates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // The controller scan is deferred until the first lookup, so it uses the
            // configuration's services as they are at that time. Lazy's default mode builds the
            // map only once, even under concurrent first requests.
            Controllers = new Lazy<Dictionary<string, HttpControllerDescriptor>>(InitializeControllerDictionary);
        }
        /// <summary>
        /// Returns a map, keyed by controller string
        /// </summary>
        /// <returns></returns>
        public IDictionary<string, HttpControllerDescriptor> GetControllerMapping() => Controllers.Value;
        /// <summary>
        /// Selects a HttpControllerDescriptor for the given request
        /// </summary>
        /// <param name="request">The request message</param>
        public HttpControllerDescriptor SelectController(HttpRequestMessage request)
        {

            var routeData = request.GetRouteData();
            if (routeData == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // When the route has no version value, CurrentVersion (default "v1") is used.
            var version = GetRouteVariable<string>(routeData, VersionKey);
            if (version == null)
            {
                version = CurrentVersion;
            }

            var controllerName = GetRouteVariable<string>(routeData, ControllerKey);
            if (controllerName == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // The key has the form "version.controller", e.g. "v1.Printers", and is matched
            // without regard to case.
            var key = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", version, controllerName);
            HttpControllerDescriptor controller;
            if (Controllers.Value.TryGetValue(key, out controller))
            {
                return controller;
            }

            // Duplicates is filled while Controllers.Value is built, and that happened at the
            // lookup above, so it is complete here.
            if (Duplicates.Contains(key))
            {
                var error = request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Multiple controllers were found that match this request.");
                throw new HttpResponseException(error);
            }

            throw new HttpResponseException(HttpStatusCode.NotFound);
        }
        private string CurrentVersion { get; }
        private string VersionKey { get; }
        private string ControllerKey { get; }
        private HttpConfiguration Configuration { get; }
        private Lazy<Dictionary<string, HttpControllerDescriptor>> Controllers { get; }
        private HashSet<string> Duplicates { get; }
        private static T GetRouteVariable<T>(IHttpRouteData routeData, string name)
        {
            if (routeData.Values.TryGetValue(name, out var result))
            {
                // The cast throws InvalidCastException if the route value is not a T.
                return (T)result;
            }
            return default(T);
        }
        private Dictionary<string, HttpControllerDescriptor> InitializeControllerDictionary()
        {
            var dictionary = new Dictionary<string, HttpControllerDescriptor>(StringComparer.OrdinalIgnoreCase);

            var assembliesResolver = Configuration.Services.GetAssembliesResolver();
            var controllersResolver = Configuration.Services.GetHttpControllerTypeResolver();

            var controllerTypes = controllersResolver.GetControllerTypes(assembliesResolver);


            // Create a controller per version/name
            foreach (var controllerType in controllerTypes)
            {
                // The last namespace segment acts as the version. For example, "X.Controllers.v2"
                // with "PrintersController" gives "v2.Printers". A type with no namespace gives
                // ".Printers".
                var ns = controllerType.Namespace?.Split(Type.Delimiter);
                // This cuts off as many trailing characters as "Controller" has, e.g.
                // "PrintersController" becomes "Printers".
                var controllerName = controllerType.Name.Remove(controllerType.Name.Length - DefaultHttpControllerSelector.ControllerSuffix.Length);
                var key = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", ns?[ns.Length - 1], controllerName);

                // Check for duplicate keys
                if (dictionary.Keys.Contains(key))
                {
                    // The first type with this key stays in the dictionary until the removal loop
                    // below, and later ones are skipped.
                    Duplicates.Add(key);
                    continue;
                }

                dictionary[key] = new HttpControllerDescriptor(Configuration, controllerType.Name, controllerType);
            }

            // Remove duplicate controllers from the list, so we
            // return an error indicating the uniqueness of the
            // controller
            foreach (var item in Duplicates)
            {
                // Every duplicated key is removed entirely, so such requests get a 500 error
                // instead of an arbitrary controller.
                dictionary.Remove(item);
            }

            return dictionary;
        }
    }
}
