using System;
using System.Diagnostics;
using System.Security;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Reports exceptions the library catches: to the log, the trace, or the Application event
    /// log. Reporting never throws.
    /// </summary>
    public static class ExceptionHelper
    {
        private const string EventLogSource = "Nokia.ElneBex";

        /// <summary>
        /// Writes the exception to the log (Logging.error).
        /// </summary>
        public static void ProcessUnhandledExceptionLogOnly(Exception exception)
        {
            Logging.error(exception.ToString());
        }

        /// <summary>
        /// Writes the exception to the Application event log without any logging configuration;
        /// where the event log cannot be written it goes to the trace.
        /// </summary>
        public static void ProcessUnhandledExceptionEventLogNoConf(Exception exception)
        {
            try
            {
                if (!EventLog.SourceExists(EventLogSource))
                    EventLog.CreateEventSource(EventLogSource, "Application");
                EventLog.WriteEntry(EventLogSource, exception.ToString(), EventLogEntryType.Error, 1001);
            }
            catch (Exception)
            {
                Trace.TraceError(exception.ToString());
            }
        }

        /// <summary>
        /// Writes the exception to the trace as a warning.
        /// </summary>
        public static void TraceWarningNoConf(Exception exception)
        {
            Trace.TraceWarning(exception.ToString());
        }

        /// <summary>
        /// An exception whose message is the error XML that ExceptionXMLParser reads
        /// (error/errorentry/description and errorcode).
        /// </summary>
        public static Exception NewMPlatformXmlException(uint hRes, string message)
        {
            return new Exception("<error><errorentry><description>" + SecurityElement.Escape(message) + "</description><errorcode>"
                + hRes + "</errorcode></errorentry></error>");
        }

        public static Exception NewInvalidOperationException(string message)
        {
            return new InvalidOperationException(message);
        }
    }
}
