using System;
using System.Diagnostics;

namespace Nokia.NokiaPhotos.ClassLibrary
{
    /// <summary>
    /// Enables specification of the log format.
    /// This enables easy switch which part of the exception is logged to the event log.
    /// </summary>
    [FlagsAttribute]
    public enum ENPEventLoggerFormat
    {
        /// <summary>
        /// Add exception type and message to log string.
        /// Prefer use ENPEventLoggerFormat.ExtractAndAddInnerExceptions
        /// as it also includes the inner exceptions.
        /// </summary>
        AddException = 0x0001, 
        /// <summary>
        /// Add the stack trace of the exception that is explicitely provided as parameter.
        /// Combined with the other flags, the stack trace of every logged exception is added.
        /// </summary>
        AddStackTrace = 0x0002,   
        /// <summary>
        /// Check if any inner exceptions exist. If so, add exception type and message to the log.
        /// </summary>
        ExtractAndAddInnerExceptions = 0x0004, 
        /// <summary>
        /// The format WriteLogEntry() uses.
        /// </summary>
        Default = ExtractAndAddInnerExceptions | AddStackTrace,
    }

    /// <summary>
    /// The class enables simple usage for writing messages and eventually exceptions into
    /// the windows event log
    /// </summary>
    public class NPEventLogger
    {
        // constructors
        public NPEventLogger(string source)
            : this(source, "", null, EventLogEntryType.Warning)
        {
        }
        public NPEventLogger(string source, string strMessage)
            : this(source, strMessage, null, EventLogEntryType.Warning)
        {
        }
        /// <summary>
        /// Supplying an exception without an explicit type makes the entry an Error; the overloads
        /// without an exception default to Warning.
        /// </summary>
        public NPEventLogger(string source, string strMessage, Exception e)
            : this(source, strMessage, e, EventLogEntryType.Error)
        {
        }
        public NPEventLogger(string source, string strMessage, EventLogEntryType entryType)
            : this(source, strMessage, null, entryType)
        {
        }

        public NPEventLogger(string source, string strMessage, Exception e, EventLogEntryType entryType)
        {
            // Property setters only store values; the empty catch keeps construction from ever
            // throwing into the caller.
            try
            {
                Message = strMessage;
                ExceptionToBeLogged = e;
                LogEntryType = entryType;
                SourceName = source;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts empty so a logger built without a message still yields a non-null text.
        /// </summary>
        private string msg = "";
        private Exception ex;
        private EventLogEntryType eventType;
        private string LogName;
        private string SourceName;

        public void WriteLogEntry()
        {
            // Default format logs the full inner exception chain with a stack trace for each
            // exception.
            WriteLogEntry(ENPEventLoggerFormat.ExtractAndAddInnerExceptions | ENPEventLoggerFormat.AddStackTrace);
        }

        public void WriteLogEntry(ENPEventLoggerFormat format)
        {
            // Every failure, including event log access errors, is swallowed so logging never
            // disturbs the application.
            try
            {
                string exceptionStr = "";
                string stackTraceStr = "";
                if (ExceptionToBeLogged != null)
                {
                    // Create exception info string, including inner exception data if enabled
                    if (IsDefined(format, ENPEventLoggerFormat.ExtractAndAddInnerExceptions) ||
                        IsDefined(format, ENPEventLoggerFormat.AddException))
                    {
                        // Walks the exception chain; with only AddException set the loop stops
                        // after the outermost exception, with ExtractAndAddInnerExceptions it
                        // continues until InnerException is null.
                        Exception ex = ExceptionToBeLogged;
                        do
                        {
                            exceptionStr += "\n\nExeption type: \n\t" + ex.GetType().ToString();
                            exceptionStr += "\nException message:\n\t" + ex.Message + "\n";
                            // AddStackTrace here adds a trace for every exception written, not
                            // only the outermost one.
                            if (IsDefined(format, ENPEventLoggerFormat.AddStackTrace))
                            {
                                exceptionStr += "\nStack trace:\n";
                                exceptionStr += ex.StackTrace;
                            }
                            ex = ex.InnerException;
                            if (ex == null)
                                break;
                        } while (IsDefined(format, ENPEventLoggerFormat.ExtractAndAddInnerExceptions));
                    }

                    // Create stack trace string, special case to get access to the outermost exception stack trace
                    else if (IsDefined(format, ENPEventLoggerFormat.AddStackTrace) && ExceptionToBeLogged != null)
                    {
                        stackTraceStr = "\n\nStack trace:\n";
                        stackTraceStr += ExceptionToBeLogged.StackTrace;
                    }
                }

                // full exception info
                string fullMsg = this.Message + exceptionStr + stackTraceStr;
                // Nothing is written when the source is not registered; the source is never
                // created here, so entries for an unknown source are dropped silently.
                if (EventLog.SourceExists(this.SourceName))
                {
                    EventLog objEventLog = new EventLog();
                    objEventLog.Source = this.SourceName;
                    // Log falls back to "Application" when no log name was set.
                    objEventLog.Log = this.Log;
                    objEventLog.WriteEntry(fullMsg, this.LogEntryType);
                }
            }
            catch 
            {
            }
        }

        public string Message
        {
            get { return msg; }
            set { msg = value; }
        }

        public Exception ExceptionToBeLogged
        {
            get { return ex; }
            set { ex = value; }
        }

        public System.Diagnostics.EventLogEntryType LogEntryType
        {
            get { return eventType; }
            set { eventType = value; }
        }

        public string Log
        {
            get
            {
                if (LogName == null)
                    LogName = "Application";
                return LogName;
            }
            set { LogName = value; }
        }

        /// <summary>
        /// True only when all bits of isDefined are set in value, so a combined mask such as
        /// AddException | AddStackTrace requires both flags.
        /// </summary>
        private bool IsDefined(ENPEventLoggerFormat value, ENPEventLoggerFormat isDefined)
        {
            return ((value & isDefined) == isDefined);
        }
    }
}
