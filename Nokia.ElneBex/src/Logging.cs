using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;
namespace Nokia.ElneBex
{

    /// <summary>
    /// Static log helpers over the Enterprise Library Logger. All entries share event id 1001;
    /// priority rises 0 to 3 from debug to error.
    /// </summary>
    public class Logging
    {

        /// <summary>
        /// log debug.
        /// </summary>
        /// <param name="str">The string that will be written to the log.</param>
        public static void debug(string str)
        {
            // Logging failures are swallowed so that a missing or broken logging configuration
            // never disturbs the caller.
            try
            {
                LogEntry logEntry = new LogEntry();

                logEntry.EventId = 1001;
                logEntry.Priority = 0;
                logEntry.Message = str;
                logEntry.Categories.Add("Tracing");
                Logger.Write(logEntry);

            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// log info.
        /// </summary>
        /// <param name="str">The string that will be written to the log.</param>
        public static void info(string str)
        {
            try
            {
                LogEntry logEntry = new LogEntry();

                logEntry.EventId = 1001;
                logEntry.Priority = 1;
                logEntry.Message = str;
                logEntry.Categories.Add("Tracing");
                Logger.Write(logEntry);

            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// log warnings.
        /// </summary>
        /// <param name="str">The string that will be written to the log.</param>
        public static void warn(string str)
        {
            try
            {
                LogEntry logEntry = new LogEntry();

                logEntry.EventId = 1001;
                logEntry.Priority = 2;
                logEntry.Message = str;
                logEntry.Categories.Add("Tracing");
                Logger.Write(logEntry);

            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// log errors.
        /// </summary>
        /// <param name="str">The string that will be written to the log.</param>
        public static void error(string str)
        {
            try
            {
                LogEntry logEntry = new LogEntry();

                logEntry.EventId = 1001;
                logEntry.Priority = 3;
                logEntry.Message = str;
                // Only errors go to "Default Category"; the other levels use "Tracing", so
                // listener configuration must cover both.
                logEntry.Categories.Add("Default Category");
                Logger.Write(logEntry);
                
            }
            catch (System.Exception)
            {
            }
        }

	}//class Logging
}//namespace Nokia.ElneBex
