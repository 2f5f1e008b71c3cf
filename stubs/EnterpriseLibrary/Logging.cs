// Stand-in for Microsoft Enterprise Library Logging (LogEntry, Logger.Write): entries go to the
// System.Diagnostics trace listeners, the library's default destination.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        private readonly ICollection<string> _categories = new List<string>();

        public int EventId { get; set; }

        public int Priority { get; set; }

        public string Message { get; set; }

        public ICollection<string> Categories
        {
            get { return _categories; }
        }
    }

    public static class Logger
    {
        public static void Write(LogEntry log)
        {
            Trace.WriteLine(string.Format("{0:O} [{1}] event {2} priority {3}: {4}", DateTime.Now,
                string.Join(",", log.Categories), log.EventId, log.Priority, log.Message));
        }
    }
}
