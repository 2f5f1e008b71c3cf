using System;
using Microsoft.Win32;
using System.IO;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;
using Nokia.MPlatform.MItems;
using System.Diagnostics;
using System.Text;

namespace Nokia.NokiaPhotos.ClassLibrary
{
  public class NPLoggingHelper
  {
    // These values are set in static constructor - these are names of the registry values
    private static readonly string NP_REGVALUE_FILELOGGINGLEVEL;

    private static readonly string NP_REGVALUE_EVENTLOGGINGLEVEL;

    private static readonly string NP_REGVALUE_LOGFILE;

    // levels for logging and log file name
    private static ENPLoggingLevel m_eFileLevel;

    private static ENPLoggingLevel m_eEventLevel;

    private static string m_strLogFile;

    /// <summary>
    /// The higher of the file and event levels, so a message passes this gate if either sink wants
    /// it.
    /// </summary>
    public static ENPLoggingLevel LoggingLevel
    {
      get
      {
        if (FileLevel >= EventLevel)
        {
          return FileLevel;
        }

        return EventLevel;
      }
    }

    private static ENPLoggingLevel FileLevel
    {
      get { return m_eFileLevel; }
      set { m_eFileLevel = value; }
    }

    private static ENPLoggingLevel EventLevel
    {
      get { return m_eEventLevel; }
      set { m_eEventLevel = value; }
    }

    private static string LogFile
    {
      get { return m_strLogFile; }
      set { m_strLogFile = value; }
    }

    /// <summary>
    /// Order matters: a message is written when its level is at or below the configured level, so
    /// Trace includes everything.
    /// </summary>
    public enum ENPLoggingLevel
    {
      Disabled = 0,
      Error,
      Warning,
      Debug,
      Trace,
      // names the callers use
      Info = Debug,
      INFO = Debug,
      ELogLevelInfo = Debug,
      Normal = Debug,
      NORMAL = Debug,
      Log = Debug,
      kDEBUG = Debug,
      WARNING = Warning,
      ELogLevelInfoMax = Trace
    }

    /// <summary>
    /// Both levels start as Disabled with no log file, and any registry read or cast failure resets
    /// to that state, so logging stays off rather than failing type initialisation.
    /// </summary>
    static NPLoggingHelper()
    {
      NP_REGVALUE_FILELOGGINGLEVEL = "FileLogLevel";

      NP_REGVALUE_EVENTLOGGINGLEVEL = "EventLogLevel";

      NP_REGVALUE_LOGFILE = "File";

      m_eFileLevel = ENPLoggingLevel.Disabled;

      m_eEventLevel = ENPLoggingLevel.Disabled;

      m_strLogFile = null;

      try
      {
        // v is reused across reads, but each cast happens only after a successful read, so a stale
        // value is never cast.
        Object v = null;
        if (NPUtilities.GetCurrentUserRegistryValue(NPUtilities.NP_HKEY_CURRENT_USER_LOGGING, NP_REGVALUE_FILELOGGINGLEVEL, ref v))
        {
          // The unboxing cast needs the registry value to be a DWORD; any other type throws and
          // disables all logging.
          FileLevel = (ENPLoggingLevel)v;
        }

        if (NPUtilities.GetCurrentUserRegistryValue(NPUtilities.NP_HKEY_CURRENT_USER_LOGGING, NP_REGVALUE_EVENTLOGGINGLEVEL, ref v))
        {
          EventLevel = (ENPLoggingLevel)v;
        }

        if (NPUtilities.GetCurrentUserRegistryValue(NPUtilities.NP_HKEY_CURRENT_USER_LOGGING, NP_REGVALUE_LOGFILE, ref v))
        {
          LogFile = (string)v;
        }

      }
      catch (Exception )
      {
        FileLevel = ENPLoggingLevel.Disabled;
        EventLevel = ENPLoggingLevel.Disabled;
        LogFile = null;
      }
    }

    public static void WriteLogEntry(ENPLoggingLevel level, string message)
    {
      // This overload checks only the file level, so event-log-only settings never see these
      // messages.
      if (m_eFileLevel != ENPLoggingLevel.Disabled && level <= m_eFileLevel)
      {
        WriteLogEntry(level, message, new object[]{ });
      }
    }

    // IMItem (mitem) overload of WriteLogEntry function for logging
    public static void WriteLogEntry(ENPLoggingLevel level, string message, IMItem i)
    {
      if (m_eFileLevel != ENPLoggingLevel.Disabled && level <= m_eFileLevel)
      {
        // These overloads pass the item text as a format argument, so braces in message are
        // treated as format placeholders.
        WriteLogEntry(level, message, i.ToString(2));
      }
    }

    // IMEnum (menum) overload of WriteLogEntry function for logging
    public static void WriteLogEntry(ENPLoggingLevel level, string message, IMEnum e)
    {
      if (m_eFileLevel != ENPLoggingLevel.Disabled && level <= m_eFileLevel)
      {
        WriteLogEntry(level, message, e.ToString(2));
      }
    }




    public static void WriteLogEntry(ENPLoggingLevel eLoggingLevel, string strMessage, params object[] args)
    {
      try
      {
        if (LoggingLevel != ENPLoggingLevel.Disabled && eLoggingLevel <= LoggingLevel)
        {
          // With no arguments the message is written as is, so literal braces do not break
          // formatting.
          if (args.Length != 0)
          {
            WriteLogEntryImpl(eLoggingLevel, string.Format(strMessage, args));
          }
          else
          {
            WriteLogEntryImpl(eLoggingLevel, strMessage);
          }
        }
      }
      catch (Exception )
      {
        // if it is possible to share the impact on the user, we could show a dialog with text "Logging failed"
        // but i think this should be omitted so we can maintain the offline/online time. Actually it could also jeopardize
        // offline/online because this is a dialog (this is strict time measurement) and no sync at all will do to it
      }
    }

    private static void WriteLogEntryImpl(ENPLoggingLevel eLoggingLevel, string strMessage)
    {
      try
      {
        if ((FileLevel != ENPLoggingLevel.Disabled) && (eLoggingLevel <= FileLevel) && (LogFile != null))
        {
          // The file is opened and closed on every entry in UTF-16 append mode, so concurrent
          // writers can conflict and their entries are dropped.
          StreamWriter streamCurrentLog = new StreamWriter(LogFile, true /*append the log file*/, Encoding.Unicode);

          // Entries are tab-separated: local time, level name and message.
          streamCurrentLog.WriteLine(String.Format("{0}\t{1}\t{2}",
            DateTime.Now, eLoggingLevel, strMessage));

          streamCurrentLog.Flush();
          streamCurrentLog.Close();
        }

        // Debug and Trace both go to the event log as Information.
        if (EventLevel != ENPLoggingLevel.Disabled && eLoggingLevel <= EventLevel)
        {
          EventLogEntryType entryType = EventLogEntryType.Information;
          switch (eLoggingLevel)
          {
            case ENPLoggingLevel.Error:
              entryType = EventLogEntryType.Error;
              break;
            case ENPLoggingLevel.Warning:
              entryType = EventLogEntryType.Warning;
              break;
            case ENPLoggingLevel.Debug:
            case ENPLoggingLevel.Trace:
              entryType = EventLogEntryType.Information;
              break;
            case ENPLoggingLevel.Disabled:
              break;
          }

          NPEventLogger logger = new NPEventLogger(NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), strMessage, entryType);
          logger.WriteLogEntry();
        }
      }
      catch (Exception )
      {
        // if it is possible to share the impact on the user, we could show a dialog with text "Logging failed"
        // but i think this should be omitted so we can maintain the offline/online time. Actually it could also jeopardize
        // offline/online because this is a dialog (this is strict time measurement) and no sync at all will do to it
      }
    }
  }
}
