using System;
using System.ComponentModel;

namespace Nokia.NokiaPhotos.ClassLibrary
{
  /// <summary>
  /// Work run by a progress dialog on a BackgroundWorker; Dispose is called from the worker when
  /// the work is done.
  /// </summary>
  public abstract class NPWorkerClient : IDisposable
  {
    public abstract object Work(object param, BackgroundWorker worker, DoWorkEventArgs e);

    public virtual void Dispose()
    {
    }
  }
}
