/*
 * Every public Process method ends in Report and differs only in the event log entry type and log
 * level: Warning for ProcessUnhandledExceptionLogOnlyWarning, Error for the other four. Report
 * writes the message, its Data entries and the full exception text to the log file, then writes
 * the message and Data entries to the event log.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.ClassLibrary
{
  /// <summary>
  /// Reports exceptions that the code caught but cannot handle: they are written to the log file
  /// and to the event log (with the entries of Exception.Data) and not rethrown.
  /// </summary>
  public static class NPExceptionHelper
  {
    public static void ProcessUnhandledException(Exception ex)
    {
      Report(ex, EventLogEntryType.Error, NPLoggingHelper.ENPLoggingLevel.Error);
    }

    public static void ProcessUnhandledExceptionNoRethrow(Exception ex)
    {
      Report(ex, EventLogEntryType.Error, NPLoggingHelper.ENPLoggingLevel.Error);
    }

    public static void ProcessUnhandledCommandHandlerException(Exception ex)
    {
      Report(ex, EventLogEntryType.Error, NPLoggingHelper.ENPLoggingLevel.Error);
    }

    public static void ProcessUnhandledExceptionLogOnly(Exception ex)
    {
      Report(ex, EventLogEntryType.Error, NPLoggingHelper.ENPLoggingLevel.Error);
    }

    public static void ProcessUnhandledExceptionLogOnlyWarning(Exception ex)
    {
      Report(ex, EventLogEntryType.Warning, NPLoggingHelper.ENPLoggingLevel.Warning);
    }

    /// <summary>
    /// Builds the exception without throwing it, so the caller has to throw it.
    /// </summary>
    public static ArgumentException NewArgumentException(string message)
    {
      return new ArgumentException(message);
    }

    private static void Report(Exception ex, EventLogEntryType entryType, NPLoggingHelper.ENPLoggingLevel level)
    {
      // A null exception is dropped without any output.
      if (ex == null)
      {
        return;
      }
      try
      {
        StringBuilder sb = new StringBuilder(ex.Message);
        // Each Data entry goes on its own line: Message "Load failed" with Data["Path"] = "a.jpg"
        // gives "Load failed", then the line "Path: a.jpg".
        foreach (DictionaryEntry entry in ex.Data)
        {
          sb.Append("\n").Append(entry.Key).Append(": ").Append(entry.Value);
        }
        string message = sb.ToString();
        NPLoggingHelper.WriteLogEntry(level, message + "\n" + ex);

        string source = null;
        // If the name lookup fails, source stays null and the event log entry is still written.
        try
        {
          source = NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME");
        }
        catch (Exception)
        {
        }
        new NPEventLogger(source, message, ex, entryType).WriteLogEntry();
      }
      catch (Exception)
      {
        // reporting never throws into the caller
      }
    }
  }
}
