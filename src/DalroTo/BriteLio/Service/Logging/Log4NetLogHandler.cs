/*
 * Adapts log4net to ILogService and ILogHandler: one instance hands out a handler per type, and
 * each handler writes enum-coded entries. Write derives a level from the codepoint's name and
 * skips disabled levels. It then builds a LoggingEvent whose logger name joins the logger, the
 * enum type and the value.
 */
namespace DalroTo.BriteLio.Service.Logging
{
    #region - Styleguide -

    using log4net;
    using log4net.Core;
    using log4net.Util;
    using DalroTo.BriteLio.Common.Logging;
    using System;

    #endregion

    public class Log4NetLogHandler : ILogHandler, ILogService
    {
        #region - Article -

        private ILog log;

        #endregion

        #region - Construction -

        public Log4NetLogHandler(ILog log = null)
        {
            this.log = log ?? LogManager.GetLogger("root");
        }

        #endregion

        #region - Methods -

        public ILogHandler GetHandler(Type type)
        {
            // The new logger lives in the same repository as this one and is named after the given
            // type.
            return new Log4NetLogHandler(LogManager.GetLogger(log.Logger.Repository.Name, type));
        }

        public ILogHandler GetHandler<T>(T obj)
        {
            // Uses the static type T, so obj itself is never read.
            return GetHandler(typeof(T));
        }

        public void Write(Enum codepoint, object obj)
        {
            // Any failure is reported to log4net's internal LogLog instead of propagating, so
            // logging cannot break the caller.
            try
            {
                var logger = log.Logger;
                var level = GetLevel(codepoint, obj);

                if (logger.IsEnabledFor(level))
                {
                    logger.Log(CreateEvent(level, logger, codepoint, obj));
                }
            }
#pragma warning disable CS0168 // Die Variable "ex" ist deklariert, wird aber nie verwendet.
            catch (Exception ex)
            {
                LogLog.Error(GetType(), "Exception in Write()", ex);
            }
#pragma warning restore CS0168 // Die Variable "ex" ist deklariert, wird aber nie verwendet.

            return;
        }

        protected virtual LoggingEvent CreateEvent(Level level, ILogger logger, Enum codepoint, object obj)
        {
            var type = logger.Name;
            var codename = codepoint.GetType().FullName;

            // Example: the enum type AppDomainExceptionLogHandler+Failure starts with the logger
            // name AppDomainExceptionLogHandler (both as full names), which gives
            // ...AppDomainExceptionLogHandler+Failure.Fatal. An unrelated enum is prefixed with
            // the logger name instead.
            type = codename.StartsWith(type)
                ? string.Format("{0}.{1}", codename, codepoint)
                : string.Format("{0}.{1}.{2}", type, codename, codepoint);

            return new LoggingEvent(GetType(), logger.Repository, type, level, obj is Exception ? "Exception" : Convert.ToString(obj), obj as Exception);
        }

        protected virtual Level GetLevel(Enum codepoint, object obj)
        {
            var codedesc = codepoint.ToString().ToLower();

            var isError = (obj is Exception || codedesc.Contains("error") || codedesc.Contains("fatal"));
            var isWarning = (codedesc.Contains("fail") || codedesc.Contains("warn"));
            var isDebug = (codedesc.Contains("debug") || codedesc.Contains("trace"));

            // Debug wins over warn, and warn wins over error: a codepoint named ErrorFailed
            // becomes Warn, and an Exception logged with a TraceStart codepoint becomes Debug.
            return isDebug ? Level.Debug : (isWarning ? Level.Warn : (isError ? Level.Error : Level.Info));
        }

        #endregion
    }
}
