/*
 * An Enterprise Library exception handler that wraps the exception with a user-facing message and
 * queues a message box showing it on the application dispatcher. If that box returns Cancel, the
 * application shuts down. The original exception goes back to the handling pipeline.
 */
using System;
using System.Windows;
using System.Collections.Specialized;
using System.Windows.Threading;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Configuration;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Dialogs;


namespace Nokia.NokiaPhotos.Utilities
{
    /// <summary>
    /// Lets the handler be declared in configuration as a custom handler.
    /// </summary>
    [ConfigurationElementType(typeof(CustomHandlerData))]    
    public class NPMessageBoxExceptionHandler : IExceptionHandler
    {
        /// <summary>
        /// The configuration values are accepted and ignored.
        /// </summary>
        public NPMessageBoxExceptionHandler(NameValueCollection ignore)
        {
        }

        public Exception HandleException(Exception exception, Guid handlingInstanceId)
        {
            string exceptionMessage = GetMessage(exception);
            Exception newException = new Exception(exceptionMessage, exception);

		    // Without an application or dispatcher, no message box is shown and the exception is
		    // just passed on.
		    if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    (ThreadStart)delegate ()
                    {
                        MessageBoxResult result = ShowExceptionMsgBox(newException);
                        if (result == MessageBoxResult.Cancel)
                        {
                            Application.Current.Shutdown();
                        }

                    });
            }

            // Returns the original exception, not the wrapper, so the wrapper only carries the
            // displayed text.
            return exception;
        }

        internal static MessageBoxResult ShowExceptionMsgBox(Exception ex)
        {
            Window owner = null;
            // The main window is used as owner only while it is visible; otherwise the box has no
            // owner.
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
                owner = Application.Current.MainWindow;
            return ShowMsgBox(owner, ex.Message + System.Environment.NewLine + System.Environment.NewLine); 
        }

        internal static MessageBoxResult ShowMsgBox(Window owner, string strMsg)
        {
            // Kept as the caption if the resource lookup throws.
            string strCaption = "Error";

            try
            {
                strCaption = NPResourceUtilities.GetUIString("IDS_ERROR");
            }
            catch
            { 
            }

            return NPMessageBox.Show(owner, strMsg, strCaption, MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
        }

        private string GetMessage(Exception exception)
        {
            string msg = null;
            try
            {

                // OutOfMemoryException keeps its own message, other exceptions get the localized
                // generic text, and if the lookup throws, the fixed English text is used.
                if (exception is OutOfMemoryException)
                {
                    msg = exception.Message;
                }
                else
                {
                    msg = NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED");
                }
            }
            catch
            {
                msg = "An error occurred. Detailed information written to Event Log.";
            }

            return msg;
        }
    }
}
