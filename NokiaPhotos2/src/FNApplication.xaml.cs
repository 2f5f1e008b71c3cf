/*
 * Runs application-wide setup and teardown for the WPF app. The constructor hooks an event-log
 * writer for unhandled dispatcher exceptions, names the UI thread and applies an optional culture
 * read from the registry before any window exists. OnStartup then loads the localized string
 * table. The window handlers act on whichever window is active, and OnExit records the shutdown
 * time in the registry, then stops content event handling and clears the shared UI globals.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Shell;

//namespaces
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Utilities;
using Nokia.PCFramework.UI.Controls;


namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// Main application class
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The thread name set here is the one Current_DispatcherUnhandledException puts into its
        /// log message for exceptions on this dispatcher.
        /// </summary>
        public App()
            : base()
        {
            // Handle unhandled exceptions of the dispatcher
            Current.DispatcherUnhandledException +=
                    new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);

            // Set the name of the UI thread.
            Dispatcher.CurrentDispatcher.Thread.Name = "MainApplicationUIThread";

            // An empty identifier means no override, so the thread keeps the culture it started
            // with.
            string strCultureIdentifier = GetCultureIdentifier();
			if (strCultureIdentifier.Length > 0)
			{
				CultureInfo customCultureInfo = new CultureInfo(strCultureIdentifier);
				// Both CurrentCulture (number and date formatting) and CurrentUICulture (resource
				// lookup) are switched so they stay consistent with each other.
				System.Threading.Thread.CurrentThread.CurrentCulture = customCultureInfo;
				System.Threading.Thread.CurrentThread.CurrentUICulture = customCultureInfo;
			}
		}

        /// <summary>
        /// Reads the culture identifier set in the registry.
        /// </summary>
        public string GetCultureIdentifier()
        {
            // This default is also the result when the key is missing or any step below throws.
            string strCulture = "";

            try
            {
                RegistryKey npKey = Registry.LocalMachine.OpenSubKey("Software\\Nokia\\NokiaPhotos");
                if (npKey != null)
                {
                    // If the stored value is not a string, the cast throws and the catch leaves
                    // strCulture as "".
                    strCulture = (string)npKey.GetValue("Culture", "");
                }
            }
            catch (Exception)
            {
                // Ignore exceptions
            }

            return strCulture;
        }

        /// <summary>
        /// Writes the exception to the system event log under the localized application name;
        /// e.Handled is not set here.
        /// </summary>
        void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string exceptionmessage = "";

            // Every link in the chain is checked, so a dispatcher without a named thread still
            // gets the generic message.
            if ((e.Dispatcher != null) &&
                (e.Dispatcher.Thread != null) && (e.Dispatcher.Thread.Name != null))
            {
                exceptionmessage = "Unhandled exception in thread: " + e.Dispatcher.Thread.Name;
            }
            else
            {
                exceptionmessage = "Unhandled exception";
            }

            string sysAppname = NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME");
            NPEventLogger eventLogger = new NPEventLogger(sysAppname, exceptionmessage, e.Exception, EventLogEntryType.Error);
            eventLogger.WriteLogEntry();
        }

        /// <summary>
        /// OnStartup
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The using block disposes the timer as soon as initialization finishes, so it
            // measures only the LocalizedString.Initialize call.
            using (NPPerformanceTimer localizationInitTimer = new NPPerformanceTimer("Localization init"))
            {
                Utilities.LocalizedString.Initialize(NPResourceUtilities.ResourceMgr);
            }
       }

        /// <summary>
        /// Minimize the window in focus
        /// </summary>
        private void MinimizeWindow(object source, RoutedEventArgs e)
        {
            // Returns after the first active window, so at most one window is minimized.
            foreach (System.Windows.Window window in this.Windows)
            {
                if (window.IsActive)
                {
                    window.WindowState = WindowState.Minimized;
                    return;
                }
            }
        }

        /// <summary>
        /// Maximizes the window in focus
        /// </summary>
        private void MaximizeWindow(object source, RoutedEventArgs e)
        {
            foreach (System.Windows.Window window in this.Windows)
            {
                if (window.IsActive)
                {
                    // Any state other than Normal, including Minimized, is set back to Normal, so
                    // repeated calls toggle between Normal and Maximized.
                    if (window.WindowState == WindowState.Normal)
                    {
                        window.WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        window.WindowState = WindowState.Normal;
                    }
                }
            }
        }

        /// <summary>
        /// Closes the window in focus
        /// </summary>
        private void CloseWindow(object source, RoutedEventArgs e)
        {
            // Closes every window whose IsActive is true.
            foreach (System.Windows.Window window in this.Windows)
            {
                if (window.IsActive)
                {
                    window.Close();
                }
            }
        }
        /// <summary>
        /// Brings the application's main window to the foreground.
        /// </summary>
        public void Activate()
        {
            this.MainWindow.Activate();
        }

        /// <summary>
        /// Exit handler 
        /// </summary>
        public void OnExit(object sender, ExitEventArgs e)
        {
            // Store the shutdown time in the registry.
            try
            {
                // The key is opened writable so the value can be set. If the key is missing or
                // cannot be written, the empty catch skips recording the time and exit continues.
                RegistryKey NokiaOrgKey = Registry.LocalMachine.OpenSubKey("Software\\Nokia\\NokiaPhotos", true);
                // ToBinary packs the DateTime and its Kind into one 64-bit value, stored as a
                // QWord that DateTime.FromBinary can restore.
                NokiaOrgKey.SetValue(NP_REGVAL_SHUTDOWNTIME, DateTime.Now.ToBinary(), RegistryValueKind.QWord);
            }
            catch
            {
                // Do nothing
            }

            // Stop content updates as well as CST & Mosync Event Timers.
            NPUIGlobals.ContentController.StopEventHandling();

            // Cleanup UI and other objects
            NPUIGlobals.Clear();
        }


        #region Registry Values

        /// <summary>
        /// Registry value name holding the shutdown time
        /// </summary>
        public static readonly string NP_REGVAL_SHUTDOWNTIME = "ShutdownTime";

        #endregion
    }
}
