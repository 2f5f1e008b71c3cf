using System;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using System.Windows;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Custom exception handler for providing Message box for Not handled exceptions 
    /// </summary>
    [ConfigurationElementType(typeof(Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Configuration.CustomHandlerData))]
    public class MessageBoxExceptionHandler : IExceptionHandler
    {
        /// <summary>
        /// Constructor for the MessageBoxExceptionHandler
        /// </summary>
        /// <param name="ignore">NameValueCollection is part of the interface for IExceptionHandler. Value is not used with in constructor.</param>
        public MessageBoxExceptionHandler(System.Collections.Specialized.NameValueCollection ignore)
        {
        }

        #region IExceptionHandler Members

        /// <summary>
        /// Handles the exception and return the object
        /// </summary>
        /// <param name="exception">Exception that has been generated</param>
        /// <param name="handlingInstanceId">handling Instance Id</param>
        public Exception HandleException(Exception exception, Guid handlingInstanceId)
        {
            // The user sees the error. A Cancel result shuts the whole application down.
            MessageBoxResult result = MessageBoxExceptionHandler.ShowExceptionMsgBox(exception);
            if (result == MessageBoxResult.Cancel)
            {
                Application.Current.Shutdown();
            }
            // Returns the same exception unchanged, so the policy's post-handling action decides
            // whether it is rethrown.
            return exception;
        }
        #endregion
        /// <summary>
        /// Shows message box with exception message
        /// </summary>
        /// <param name="e">Exception that has been generated</param>
        public static MessageBoxResult ShowExceptionMsgBox(Exception e)
        {
            // Only e.Message is shown. This handler itself writes nothing to the event log.
            return ShowMsgBox("Unrecoverable error has occurred (" + e.Message + ").\nDetails are logged to event log.");
        }

        /// <summary>
        /// Shows Message box
        /// </summary>
        internal static MessageBoxResult ShowMsgBox(string strMsg)
        {
            // OK-only box with the error icon and "Error" as its title.
            return System.Windows.MessageBox.Show(strMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
