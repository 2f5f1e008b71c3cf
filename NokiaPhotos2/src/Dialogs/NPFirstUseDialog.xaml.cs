/*
 * First-use prompt that can be dragged from any point with the left mouse button. The import-old
 * option is hidden unless the caller offers an older database, and one button ends the dialog with
 * DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Nokia.NokiaPhotos.Utilities;


namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// This dialog is used for the first use dialog
    /// </summary>
    public partial class NPFirstUseDialog : Window
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public NPFirstUseDialog(bool offerOldDB)
        {
            InitializeComponent();

            if (!offerOldDB)
            {
                this.ImportOld.Visibility = Visibility.Collapsed;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modally shown window closes it and makes ShowDialog return
            // true.
            DialogResult = true;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes a modal ShowDialog call return false.
            Close();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
 	         base.OnMouseLeftButtonDown(e);
             DragMove();
        }
    }
}
