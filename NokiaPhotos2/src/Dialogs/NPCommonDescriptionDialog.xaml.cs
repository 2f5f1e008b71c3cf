/*
 * Shows a description dialog that, once loaded, selects all existing text in the description box
 * and focuses it, so typing replaces the text. Closing reports success only for the OK button.
 */
using System.Windows;
using System.Windows.Controls;


using Nokia.NokiaPhotos.Data;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MRemoteDataStore;
using Nokia.NokiaPhotos.Controllers;
using Nokia.PCFramework;
using Nokia.PCFramework.UI;
using Nokia.PCFramework.UI.Controls;

namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// Interaction logic for NPCommonDescriptionDialog.xaml
    /// </summary>
    public partial class NPCommonDescriptionDialog : NPDialogBase
    {
        public NPCommonDescriptionDialog()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(NPCommonDescriptionDialog_Loaded);
        }

        void NPCommonDescriptionDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.description.SelectAll();
            this.description.Focus();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // Any other control closes the dialog without setting DialogResult to true.
            if (e.OriginalSource == ok_btn)
            {
                this.DialogResult = true;
            }
            this.Close();
        }
    }
}
