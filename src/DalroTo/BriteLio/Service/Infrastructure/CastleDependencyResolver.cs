/*
 * Lets Castle Windsor build Web API controllers and controls how long the container holds on to
 * what it builds. WindsorControllerActivator resolves a controller for each request and ties its
 * release to the request's disposal through the small Release wrapper.
 * TrulyTransientReleasePolicy, which WindsorConfig sets as the kernel's release policy, keeps
 * transient instances out of the container's tracking.
 */
namespace DalroTo.BriteLio.Service.Infrastructure
{
    #region - Styleguide -
    using System;
    using System.Net.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Dispatcher;
    using Castle.MicroKernel;
    using Castle.MicroKernel.Releasers;
    using Castle.Windsor;
	
    #endregion

    public class WindsorControllerActivator : IHttpControllerActivator
    {
        #region - Attributes -
        private readonly IWindsorContainer _container;
        #endregion


        #region - Construction -

        public WindsorControllerActivator(IWindsorContainer container)
        {
            this._container = container;
        }

        #endregion

        #region - Methods -

        #region - Public Methods -

        /// <summary>
        /// The controller is resolved by its concrete type. A Release wrapper registered on the
        /// request calls container.Release on this instance when Web API disposes the request, so
        /// tracked dependencies are not kept referenced after the request ends.
        /// </summary>
        public IHttpController Create(HttpRequestMessage request, HttpControllerDescriptor controllerDescriptor, Type controllerType)
        {
            var controller = (IHttpController)this._container.Resolve(controllerType);
            request.RegisterForDispose(
                new Release(
                    () => this._container.Release(controller))
            );

            return controller;
        }

        #endregion

        #endregion

        #region - Classes -

        /// <summary>
        /// Adapts a callback to IDisposable so it can be passed to RegisterForDispose; every
        /// Dispose call runs the callback again.
        /// </summary>
        private sealed class Release : IDisposable
        {
            private readonly Action _release;

            public Release(Action release)
            {
                this._release = release;
            }

            public void Dispose()
            {
                this._release();
            }
        }
        #endregion

    }

    #region trully release transient components

    [Serializable]
    public class TrulyTransientReleasePolicy : LifecycledComponentsReleasePolicy
    {
        #region - Construction -

        public TrulyTransientReleasePolicy(IKernel kernel)
            : base(kernel)
        {
        }

        public TrulyTransientReleasePolicy(Castle.Windsor.Diagnostics.ITrackedComponentsDiagnostic trackedComponentsDiagnostic, Castle.Windsor.Diagnostics.ITrackedComponentsPerformanceCounter trackedComponentsPerformanceCounter) : base(trackedComponentsDiagnostic, trackedComponentsPerformanceCounter)
        {
        }

        #endregion

        #region - Methods -

        #region - Public Methods -

        public override void Track(object instance, Castle.MicroKernel.Burden burden)
        {
            // Transient instances return before base.Track, so the container keeps no reference to
            // them; all other lifestyles are tracked by the base policy as usual.
            if (burden.Model.LifestyleType == Castle.Core.LifestyleType.Transient)
            {
                return;
            }

            base.Track(instance, burden);
        }

        #endregion

        #endregion
    }
    #endregion
}
