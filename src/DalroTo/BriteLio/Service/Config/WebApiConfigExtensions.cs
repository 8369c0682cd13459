namespace DalroTo.BriteLio.Service.Config
{
    using System;

    public static class WebApiConfigExtensions
    {
        /// <summary>
        /// This extension adds an injected handler.
        /// </summary>
        public static void AddInjectedHandler<T>(this System.Web.Http.HttpConfiguration config)
            where T : System.Net.Http.DelegatingHandler
        {
            // The handler comes from the dependency resolver; unlike AddInjectedFilter, a null
            // result is added without a check.
            var handler = (T)config.DependencyResolver.GetService(typeof (T));
            config.MessageHandlers.Add(handler);
        }

        public static void AddInjectedFilter<T>(this System.Web.Http.HttpConfiguration config)
            where T : System.Web.Http.Filters.IFilter
        {
            var filter = (T)config.DependencyResolver.GetService(typeof(T));
            // Fail at configuration time rather than adding a null filter that would break every
            // request.
            if (null == filter)
            {
                var exMsg = String.Format("Can't resolve {0}", typeof(T));
                throw new Exception(exMsg);
            }
            config.Filters.Add(filter);
        }

        /// <summary>
        /// WebAPI services are injected into the controller using constructor parameters.
        /// </summary>
        /// <typeparam name="TBase">The base type of the service used by the controller (typically an interface)</typeparam>
        /// <typeparam name="TImpl">The type of the service to use</typeparam>
        public static void ReplaceByInjectedService<TBase, TImpl>(this System.Web.Http.HttpConfiguration config)
            where TImpl : TBase
        {
            // The implementation is resolved from the container so its own dependencies are
            // injected, then replaces the Web API default for TBase.
            var impl = (TImpl)config.DependencyResolver.GetService(typeof(TImpl));
            config.Services.Replace(typeof(TBase), impl);
        }
    }
}
