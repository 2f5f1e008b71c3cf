using System;
using System.Diagnostics;

namespace Nokia.NokiaPhotos.ClassLibrary
{
  /// <summary>
  /// Measures the time from construction to Dispose and writes it to the log at Trace level.
  /// </summary>
  public sealed class NPPerformanceTimer : IDisposable
  {
    private readonly string _name;
    private readonly Stopwatch _watch;
    private bool _disposed;

    public NPPerformanceTimer(string name)
    {
      _name = name;
      _watch = Stopwatch.StartNew();
    }

    public void Dispose()
    {
      if (_disposed)
      {
        return;
      }
      _disposed = true;
      _watch.Stop();
      NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Trace, "Performance: {0} took {1} ms", _name, _watch.ElapsedMilliseconds);
    }
  }
}
