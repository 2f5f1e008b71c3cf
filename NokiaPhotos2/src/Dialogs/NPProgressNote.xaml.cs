/*
 * Shows a modeless progress note through the static ShowWithoutFade factories, which fill in the
 * message, decide whether Cancel appears and keep the object to notify. The caller keeps the
 * returned window and later calls CloseDialog on it.
 */
namespace Nokia.NokiaPhotos.Dialogs
{
    using System.Windows;

    /// <summary>
    /// A note with a running progress bar shown while an operation of unknown length runs; its
    /// Cancel button asks the operation's owner to cancel. CloseDialog closes it.
    /// </summary>
    public partial class NPProgressNote : Window
    {
        private INPCancelInterface _cancelTarget;

        public NPProgressNote()
        {
            this.InitializeComponent();
        }

        public static NPProgressNote ShowWithoutFade(INPCancelInterface cancelTarget, string msg)
        {
            return ShowWithoutFade(cancelTarget, msg, true);
        }

        public static NPProgressNote ShowWithoutFade(INPCancelInterface cancelTarget, string msg, bool canCancel)
        {
            NPProgressNote wnd = new NPProgressNote();
            wnd._cancelTarget = cancelTarget;
            wnd.WndMessageTxt.Text = msg;
            wnd.CancelButton.Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed;
            // WPF refuses an owner window that has not been shown yet, so a main window that is
            // not loaded is skipped and the note is centred on the screen.
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                wnd.Owner = Application.Current.MainWindow;
            else
                wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Show, not ShowDialog, so the call returns at once and the caller's work keeps
            // running while the note is up.
            wnd.Show();
            return wnd;
        }

        public void CloseDialog()
        {
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled first so that repeated clicks ask for cancellation only once; the note
            // itself stays open until CloseDialog is called.
            CancelButton.IsEnabled = false;
            if (_cancelTarget != null)
                _cancelTarget.CancelOperation();
        }
    }
}
