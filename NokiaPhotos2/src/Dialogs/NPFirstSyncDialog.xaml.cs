/*
 * A first-sync dialog that edits a UserSettingsMC object in place and binds to itself, raising
 * PropertyChanged so the radio buttons and checkbox follow the settings. Skip sets both the video
 * and image quality to None, OK marks the settings as needing saving, and Cancel returns false. An
 * arrow override cursor is created in the constructor and disposed before the dialog closes
 * through the buttons or the close command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.Dialogs
{
    public partial class NPFirstSyncDialog : NPDialogBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Setters write straight into this object, so choices made in the dialog stay in it
        /// whichever button closes the dialog.
        /// </summary>
        private UserSettingsMC _settings;
        private bool            _showImages;
        private bool            _showVideos;
        private NPOverrideCursor _cursor;
        private bool            _needSaving;

        public NPFirstSyncDialog(UserSettingsMC settings)
        {
            _settings = settings;   // no ref counting so no need to release it.
            // Both initial-status flags copy AskBeforeTranscodeItems.
            ShowImagesInitStatus  = _settings.AskBeforeTranscodeItems; // use this to render the RadioButtons
            ShowVideosInitStatus  = _settings.AskBeforeTranscodeItems; 
            
            // to hook data context to INotifyPropertyChanged
            InitializeComponent();     
            // Set after InitializeComponent so the XAML bindings resolve against this dialog's
            // properties.
            DataContext = this;
            // The override cursor is disposed on the Close command and on the button paths.
            _cursor = new NPOverrideCursor(System.Windows.Input.Cursors.Arrow);
        }
        
        public UserSettingsMC.ENPQuality VideoQuality
        {
            get { return _settings.TransCodeQuality; }
            set { _settings.TransCodeQuality = value; OnPropertyChanced("VideoQuality");}
        }
        
        public UserSettingsMC.ENPQuality ImageQuality
        {
            get { return _settings.ImageResizeQuality; }
            set { _settings.ImageResizeQuality = value; OnPropertyChanced("ImageQuality");}
        }

        /// <summary>
        /// True only after OK; Skip changes settings but leaves this false.
        /// </summary>
        public bool SettingsNeedsSaving
        {
            get { return _needSaving; }
        }
        
        /// <summary>
        /// Inverse of AskBeforeTranscodeItems: checking it turns asking off.
        /// </summary>
        public bool DontShowAgain
        {
            get { return !_settings.AskBeforeTranscodeItems; }
            set { _settings.AskBeforeTranscodeItems = !value; OnPropertyChanced("DontShowAgain"); }
        }
        
        public bool ShowVideosInitStatus
        {
            get { return _showVideos; }
            set { _showVideos = value; OnPropertyChanced("ShowVideosInitStatus");}
        }

        public bool ShowImagesInitStatus
        {
            get { return _showImages; }
            set { _showImages = value; OnPropertyChanced("ShowImagesInitStatus"); }
        }
        #region MessageHandlers
        private void OnBtnClicked(object sender, RoutedEventArgs e)
        {
            // One handler serves all three buttons, told apart by the routed event source.
            if (e.Source == _btnSkip)
            {
            // Application-level settings need to be set to "don't transcode anything before sync...            
            // and don't ask about it"
            _settings.TransCodeQuality = UserSettingsMC.ENPQuality.None;
            _settings.ImageResizeQuality = UserSettingsMC.ENPQuality.None;
            // see NP25-43650 && NP25-54084
            if (DontShowAgain)
            {
                _settings.AskBeforeTranscodeItems = !DontShowAgain;
            }

            this.DialogResult = true;
            }
            else if (e.Source == _btnOk)
            {
                _needSaving = true;
                this.DialogResult = true;
            }
            else if (e.Source == _btnCancel)
            {
                this.DialogResult = false;
            }

            // Runs on every path, including a source that matches none of the buttons.
            _cursor.Dispose();
            Close();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            _cursor.Dispose();
            Close();
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            WinHelp.ShowNokiaPhotosHelp(NPHelpTopicIDs.ID_HELP_OPTIMISE_VIDEOS);
        }
        #endregion

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when someone has subscribed.
        /// </summary>
        public void OnPropertyChanced(string property)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        } 
        #endregion
    }
}
