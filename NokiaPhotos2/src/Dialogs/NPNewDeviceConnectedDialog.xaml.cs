using System.Windows;
using Nokia.NokiaPhotos.NPSyncLib;

namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// Shown the first time a phone connects: the user sets how its items are copied. OK marks the
    /// device as connected once; the caller then saves the settings.
    /// </summary>
    public partial class NPNewDeviceConnectedDialog : NPDialogBase
    {
        private readonly UserSettingsMC _settings;

        public NPNewDeviceConnectedDialog(UserSettingsMC settings)
        {
            InitializeComponent();
            _settings = settings;
            DataContext = settings;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            _settings.ConnectedOnce = true;
            NPDialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
