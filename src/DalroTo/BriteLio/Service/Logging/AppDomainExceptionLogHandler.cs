/*
 * Writes app-domain crash reports to the log. The constructor gets a handler named after this
 * class from the log service, and RegisterUnhandledExceptions subscribes to the domain's
 * UnhandledException event.
 */
namespace DalroTo.BriteLio.Service.Logging
{
    #region - Styleguide -

    using System;
    using DalroTo.BriteLio.Common.Logging;

    #endregion

    public class AppDomainExceptionLogHandler
    {
        #region - Attributes -

        private readonly ILogHandler _log;

        #endregion

        #region - Construction -

        public AppDomainExceptionLogHandler(ILogService logsvc)
        {
            _log = logsvc.GetHandler<AppDomainExceptionLogHandler>(this);
        }

        #endregion

        #region - Methods -

        public void RegisterFirstChanceExceptions(AppDomain appdomain)
        {
        }

        public void RegisterUnhandledExceptions(AppDomain appdomain)
        {
            appdomain.UnhandledException += Appdomain_UnhandledException;
        }

        #region - Private Methods -

        /// <summary>
        /// Terminating exceptions are written with Failure.Fatal and others with Recoverable. The
        /// payload is an anonymous object, not an Exception, so Log4NetLogHandler logs it through
        /// its ToString text.
        /// </summary>
        private void Appdomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _log.Write(e.IsTerminating ? Failure.Fatal : Failure.Recoverable, new
            {
                IsTerminating = e.IsTerminating,
                ExceptionObject = e.ExceptionObject
            });
        }

        #endregion

        #endregion

        #region - Enums -

        private enum Failure
        {
            Fatal = 0,
            Recoverable = 1,
            FirstChance = 2
        }

        #endregion
    }
}
