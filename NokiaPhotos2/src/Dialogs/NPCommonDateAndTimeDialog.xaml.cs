/*
 * Closes a date-and-time dialog from one shared handler. The WPF DialogResult is set to true only
 * when the OK button raised the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.PCFramework.UI.Controls;

namespace Nokia.NokiaPhotos.Dialogs
{
	/// <summary>
	/// Interaction logic for NPCommonDateAndTimeDialog.xaml
	/// </summary>
	public partial class NPCommonDateAndTimeDialog : NPDialogBase
	{
		public NPCommonDateAndTimeDialog()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Several buttons can route to this handler, and e.OriginalSource tells which one was
        /// pressed. For any source other than the OK button, DialogResult stays unset, so
        /// ShowDialog returns false.
        /// </summary>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            try
            {
                if (e.OriginalSource == this.ok_btn)
                {
                    this.DialogResult = true;
                }
                this.Close();
            }
            catch (Exception ex)
            {
                // If closing fails, the exception is logged and a generic alert is shown instead.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                NPMessageBox.Show(this, NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"), this.Title, MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
            }
        }
    }
}
