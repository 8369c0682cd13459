/*
 * Logs exceptions that reach an application domain's UnhandledException event, once
 * RegisterUnhandledExceptions has subscribed this handler to that domain.
 */
using BriteLio.Common.Logging;

namespace BriteLio.Service.Logging
{
    public class AppDomainExceptionLogHandler
    {
        private readonly ILogHandler _log;

        public AppDomainExceptionLogHandler(ILogService logsvc)
        {
            _log = logsvc.GetHandler<AppDomainExceptionLogHandler>(this);
        }

        public void RegisterFirstChanceExceptions(AppDomain appdomain)
        {
        }

        public void RegisterUnhandledExceptions(AppDomain appdomain)
        {
            appdomain.UnhandledException += Appdomain_UnhandledException;
        }

        private void Appdomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Exceptions that terminate the process are logged at Information level, all others
            // only at Debug; both entries carry the flag and the exception object.
            if (e.IsTerminating)
                _log.Information(new { e.IsTerminating, e.ExceptionObject });
            else
                _log.Debug(new { e.IsTerminating, e.ExceptionObject });
        }

        private enum Failure
        {
            Fatal,
            Recoverable,
            FirstChance
        }
    }
}
