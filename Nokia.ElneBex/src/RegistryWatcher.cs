/*
 * Watches a registry key and its subtree on a BackgroundWorker thread and raises Changed whenever
 * a name or value change is reported. The constructor splits a path such as "HKLM\Software\X" into
 * a root key and a subkey path. StartAsync launches a loop that opens the key, arms a one-shot
 * change notification and waits for either that notification or the terminate event. StopAsync and
 * Dispose set the terminate event, after which the loop exits and closes the key.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Microsoft.Win32.SafeHandles;


namespace Nokia.ElneBex
{
    public class RegistryWatcher : IDisposable
    {
        // Fields
        private BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// Manual-reset, so it stays signalled until StartAsync resets it and the loop sees a stop
        /// request whenever it next waits.
        /// </summary>
        private ManualResetEvent _terminateEvent = new ManualResetEvent(false);
        private Win32Registry.HKey _hKey;
        private string _subKeyPath;
        private const Win32Registry.NotifyFilter _notifyFilter = Win32Registry.NotifyFilter.REG_NOTIFY_CHANGE_NAME | Win32Registry.NotifyFilter.REG_NOTIFY_CHANGE_ATTRIBUTES | Win32Registry.NotifyFilter.REG_NOTIFY_CHANGE_LAST_SET | Win32Registry.NotifyFilter.REG_NOTIFY_CHANGE_SECURITY;
        private const Win32Registry.SecurityAccessMask _securityMask = Win32Registry.SecurityAccessMask.KEY_READ;

        // Events
        public event EventHandler Changed;

        // Methods
        public RegistryWatcher(string registryPath)
        {
            // "HKLM\Software\X" gives root HKEY_LOCAL_MACHINE and subkey "Software\X". An unknown
            // root such as "FOO\Bar" gives INVALID and the ArgumentException below. A null path
            // throws NullReferenceException during parsing, before that check.
            this._hKey = GetHKeyFromPath(registryPath);
            this._subKeyPath = GetRegistrySubKeyPath(registryPath);
            if (this._hKey == Win32Registry.HKey.INVALID)
            {
                throw new ArgumentException("Invalid registry path value : " + registryPath);
            }
            this._worker.DoWork += new DoWorkEventHandler(this.WorkerDoWork);
            this._worker.WorkerReportsProgress = false;
            this._worker.WorkerSupportsCancellation = false;
        }

        /// <summary>
        /// Returns the text before the first backslash, or the whole path if there is none, since
        /// Split always yields at least one element.
        /// </summary>
        private static string GetRegistryRootNameFromPath(string path)
        {
            string[] paths = path.Split(new char[] { '\\' });
            if (paths.Length > 0)
            {
                return paths[0];
            }
            return "";
        }

        /// <summary>
        /// "HKCU\A\B" gives "A\B"; a path without a backslash gives an empty string.
        /// </summary>
        private static string GetRegistrySubKeyPath(string path)
        {
            int separate = path.IndexOf('\\');
            if (separate >= 0)
            {
                separate++;
                return path.Substring(separate, path.Length - separate);
            }
            return "";
        }

        /// <summary>
        /// Only the HKLM and HKCU short forms are expanded, ignoring case; other names pass through
        /// unchanged.
        /// </summary>
        private static string ExpandRegistryRootName(string name)
        {
            if (name.Equals("HKLM", StringComparison.OrdinalIgnoreCase))
            {
                return "HKEY_LOCAL_MACHINE";
            }
            if (name.Equals("HKCU", StringComparison.OrdinalIgnoreCase))
            {
                return "HKEY_CURRENT_USER";
            }
            return name;
        }

        /// <summary>
        /// Comparisons ignore case, so "hkey_users\x" maps to HKEY_USERS.
        /// </summary>
        private static Win32Registry.HKey GetHKeyFromPath(string path)
        {
            string rootKey = GetRegistryRootNameFromPath(path);
            rootKey = ExpandRegistryRootName(rootKey);
            if (rootKey.Equals("HKEY_CLASSES_ROOT", StringComparison.OrdinalIgnoreCase))
            {
                return Win32Registry.HKey.HKEY_CLASSES_ROOT;
            }
            if (rootKey.Equals("HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {
                return Win32Registry.HKey.HKEY_CURRENT_USER;
            }
            if (rootKey.Equals("HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase))
            {
                return Win32Registry.HKey.HKEY_LOCAL_MACHINE;
            }
            if (rootKey.Equals("HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                return Win32Registry.HKey.HKEY_USERS;
            }
            if (rootKey.Equals("HKEY_PERFORMANCE_DATA", StringComparison.OrdinalIgnoreCase))
            {
                return Win32Registry.HKey.HKEY_PERFORMANCE_DATA;
            }
            if (rootKey.Equals("HKEY_CURRENT_CONFIG", StringComparison.OrdinalIgnoreCase))
            {
                return Win32Registry.HKey.HKEY_CURRENT_CONFIG;
            }
            if (rootKey.Equals("HKEY_DYN_DATA", StringComparison.OrdinalIgnoreCase))
            {
                return Win32Registry.HKey.HKEY_DYN_DATA;
            }
            return Win32Registry.HKey.INVALID;
        }

        /// <summary>
        /// Runs on the worker's thread, so Changed handlers are called on that thread rather than
        /// the caller's.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            AutoResetEvent notifyEvent = new AutoResetEvent(false);
            WaitHandle[] waitHandles = new WaitHandle[] { notifyEvent, this._terminateEvent };
            IntPtr keyToWatch = IntPtr.Zero;
            try
            {
                // Opened once for the whole loop; the finally below closes it only if opening
                // returned a handle.
                keyToWatch = Win32Registry.OpenKeyEx(this._hKey, this._subKeyPath, Win32Registry.SecurityAccessMask.KEY_READ);
                using (SafeWaitHandle wait = notifyEvent.SafeWaitHandle)
                {
                    bool terminateWatcher = false;
                    while (!terminateWatcher)
                    {
                        // Re-armed on every pass because each registration signals the event once.
                        // It watches the subtree (true) for name and last-set changes and returns
                        // at once (asynchronous flag true).
                        Win32Registry.NotifyChangeKeyValueAsync(keyToWatch, true, Win32Registry.NotifyFilter.REG_NOTIFY_CHANGE_NAME | Win32Registry.NotifyFilter.REG_NOTIFY_CHANGE_LAST_SET, wait.DangerousGetHandle(), true);
                        // Waits without a timeout: index 0 is the registry event, index 1 the
                        // terminate event. If both are signalled, WaitAny returns the lower index,
                        // so a pending change is reported before stopping.
                        switch (WaitHandle.WaitAny(waitHandles, -1, true))
                        {
                            case 0:
                                this.RaiseChangedEvent();
                                break;

                            case 1:
                                terminateWatcher = true;
                                break;
                        }
                    }
                }
            }
            finally
            {
                if (!keyToWatch.Equals(IntPtr.Zero))
                {
                    Win32Registry.CloseKey(keyToWatch);
                }
            }
        }

        /// <summary>
        /// Returns false with no effect while a previous run is still busy. Resetting before
        /// starting ensures that an earlier StopAsync does not end the new run at once.
        /// </summary>
        public bool StartAsync()
        {
            if (!this._worker.IsBusy)
            {
                this._terminateEvent.Reset();
                this._worker.RunWorkerAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only signals and does not wait, so IsBusy may still be true right afterwards and an
        /// immediate StartAsync can return false.
        /// </summary>
        public void StopAsync()
        {
            if (this._worker.IsBusy)
            {
                this._terminateEvent.Set();
            }
        }

        /// <summary>
        /// The local copy keeps a handler removed between the check and the call from causing a
        /// null invocation.
        /// </summary>
        protected virtual void RaiseChangedEvent()
        {
            EventHandler changed = this.Changed;
            if (!ReferenceEquals(changed, null))
            {
                changed(this, new EventArgs());
            }
        }

        #region IDisposable members

        /// <summary>
        /// IDispose method implementation.
        /// Release all used resource.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Class destructor
        /// </summary>
        ~RegistryWatcher()
        {
            // destructor will be called when object is finalized
            Dispose(false);
        }

        /// <summary>
        /// IDispose Dispose(bool) implementation
        /// </summary>
        /// <param name="disposing">
        /// Indicates that the method has been called directly or indirectly by 
        /// a user's code. Managed and unmanaged resources can be disposed when true.
        /// If false, only unmanaged resources can be disposed.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // A stop is requested on both paths; the worker is disposed only on explicit disposal.
            StopAsync();

            if (disposing)
            {
                this._worker.Dispose();
            }
        }
        #endregion
    }
}
