using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Nokia.NokiaPhotos.ClassLibrary
{
  /// <summary>
  /// Times the long operations (start-up, import) and writes their duration to the log. Start-up
  /// is timed from the start of the process.
  /// </summary>
  public sealed class NPDiagnosticsHelper
  {
    public enum ETiming
    {
      Startup,
      Import
    }

    private static readonly NPDiagnosticsHelper _instance = new NPDiagnosticsHelper();
    private readonly Dictionary<ETiming, DateTime> _started = new Dictionary<ETiming, DateTime>();

    private NPDiagnosticsHelper()
    {
      try
      {
        _started[ETiming.Startup] = Process.GetCurrentProcess().StartTime;
      }
      catch (Exception)
      {
        _started[ETiming.Startup] = DateTime.Now;
      }
    }

    public static NPDiagnosticsHelper Instance
    {
      get { return _instance; }
    }

    public void StartTiming(ETiming timing)
    {
      lock (_started)
      {
        _started[timing] = DateTime.Now;
      }
    }

    public void StopTiming(ETiming timing)
    {
      StopTiming(timing, null);
    }

    /// <summary>
    /// Logs the time since StartTiming; a timing not started is ignored, and each start is logged
    /// once.
    /// </summary>
    public void StopTiming(ETiming timing, string info)
    {
      DateTime start;
      lock (_started)
      {
        if (!_started.TryGetValue(timing, out start))
        {
          return;
        }
        _started.Remove(timing);
      }
      TimeSpan elapsed = DateTime.Now - start;
      NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "Diagnostics: {0} took {1} ms {2}", timing, (long)elapsed.TotalMilliseconds, info ?? "");
    }
  }
}
