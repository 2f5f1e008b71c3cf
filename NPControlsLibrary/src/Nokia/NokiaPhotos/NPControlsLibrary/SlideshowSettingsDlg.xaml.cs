/*
 * Shows a modal dialog where the user sets slideshow options: whether music plays, which MP3 track
 * to use, and whether zoom-and-pan effects are on. The constructor fills the title, group headers,
 * checkboxes and buttons from localized resource strings. Callers then read and write the options
 * through properties that map straight onto the checkboxes and the track text box. Browsing picks
 * a track and remembers its folder for the next browse. Closing with OK checks the track before
 * reporting success through DialogResult.
 */
namespace Nokia.NokiaPhotos.NPControlsLibrary
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.IO;
    using System.Windows.Forms;
    using Nokia.NokiaPhotos.Dialogs;
    using Nokia.NokiaPhotos.NPResources;
    using Nokia.NokiaPhotos.Utilities;
    using Nokia.PCFramework.UI.Controls;

    /// <summary>
    /// Interaction logic for SlideshowSettingsDlg.xaml
    /// </summary>
    public partial class SlideshowSettingsDlg : NPDialogBase
    {
        /// <summary>
        /// Start directory for the file picker, set by callers or by a successful browse.
        /// </summary>
        private string _musicFolder;
        public SlideshowSettingsDlg()
        {
            InitializeComponent();
            this.Title = NPResourceUtilities.GetUIString("IDS_SLIDESHOW_SETTINGS_TITLE");
            music_group.Content = NPResourceUtilities.GetUIString("IDS_SLIDESHOW_SETTINGS_MUSIC");
            musicon.Content = NPResourceUtilities.GetUIString("IDS_SLIDESHOW_SETTINGS_MUSIC_ENABLE");
            track_label.Text = NPResourceUtilities.GetUIString("IDS_SLIDESHOW_TRACK_STATIC");
            effects_group.Content = NPResourceUtilities.GetUIString("IDS_SLIDESHOW_SETTINGS_EFFECTS_GROUP");
            zoomandpan.Content = NPResourceUtilities.GetUIString("IDS_SLIDESHOW_SETTINGS_ZOOMPAN_CHECK");
            ok_btn.Content = NPResourceUtilities.GetUIString("IDS_BUTTON_LABEL_OK");
            cancel_btn.Content = NPResourceUtilities.GetUIString("IDS_BUTTON_LABEL_CANCEL");
        }

        private void OnHelp(Object sender, RoutedEventArgs e)
        {
            WinHelp.ShowNokiaPhotosHelp(NPHelpTopicIDs.ID_HELP_SLIDESHOW_SETTINGS);
        }

        /// <summary>
        /// Shared by the OK and Cancel buttons. Only OK can give a true DialogResult, and only when
        /// music is off or the track is an existing .mp3 file.
        /// </summary>
        private void OnClose(Object sender, RoutedEventArgs e)
        {
            if (sender == ok_btn)
            {
                bool success = false;
                FileInfo mp3File = null;
                // FileInfo throws for an empty or malformed path, which leaves mp3File null and
                // success false. The extension compare is case-insensitive, so "Song.MP3" passes
                // if the file exists.
                try
                {
                    mp3File = new FileInfo(CurrentMusic);
                    if (mp3File.Extension.ToLower() == ".mp3" && mp3File.Exists)
                    {
                        success = true;
                    }
                }
                catch (Exception)
                {
                }
                // With music off, a missing or non-MP3 track is ignored and OK succeeds. With
                // music on and "C:\a\b.wav" given, the message names "b.wav" in "C:\a" and the
                // dialog closes as if cancelled.
                if (MusicOn && success == false)
                {
                    string msg = NPResourceUtilities.GetUIString("IDS_CT_ERROR_FILE_NOT_FOUND");
                    string file = CurrentMusic;
                    string folder = Directory.GetCurrentDirectory();
                    // When the path could not be parsed, the raw text and the process's current
                    // directory fill the placeholders instead.
                    if (mp3File != null)
                    {
                        file = mp3File.Name;
                        folder = mp3File.DirectoryName;
                    }
                    msg = msg.Replace("<file>", file);
                    msg = msg.Replace("<folder>", folder);
                    NPMessageBox.ShowTopmost(msg, NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), ENPMessageBoxIcon.IconExclamation);
                    this.DialogResult = false;
                    Close();
                    return;
                }
                this.DialogResult = true;
                Close();
            }
            else
            {
                this.DialogResult = false;
                Close();
            }
        }

        public bool ZoomAndPan
        {
            get
            {
                // Reading Value requires the checkbox to hold true or false, not the null
                // indeterminate state.
                return zoomandpan.IsChecked.Value;
            }
            set
            {
                zoomandpan.IsChecked = value;
            }
        }
        public bool MusicOn
        {
            get
            {
                return musicon.IsChecked.Value;
            }
            set
            {
                musicon.IsChecked = value;
            }

        }
        public string MusicFolder
        {
            get
            {
                return _musicFolder;
            }
            set
            {
                _musicFolder = value;
            }
        }
        /// <summary>
        /// Holds the track path as typed or browsed; it is checked only when OK is pressed.
        /// </summary>
        public string CurrentMusic
        {
            get
            {
                return current_music.Text;
            }
            set
            {
                current_music.Text = value;
            }
        }
        /// <summary>
        /// These static captions are read from the resource strings on each access, not held by any
        /// dialog instance.
        /// </summary>
        public static string OptionsCaption
        {
            get
            {
                return NPResourceUtilities.GetUIString("IDS_OPTIONS");
            }
        }
        public static string ExitCaption
        {
            get
            {
                return NPResourceUtilities.GetUIString("IDS_BUTTON_LABEL_EXIT");
            }
        }
        public static string Loading
        {
            get
            {
                return NPResourceUtilities.GetUIString("IDS_MSG_LOADING");
            }
        }
        /// <summary>
        /// Lets the user pick an .mp3 file. On OK, a file that exists becomes the current track and
        /// its directory becomes MusicFolder, so the next browse opens there. A cancelled picker
        /// changes nothing.
        /// </summary>
        private void OnBrowse(Object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = NPResourceUtilities.GetUIString("IDS_MP3FILES") + " (*.mp3)|*.mp3||";
            dlg.InitialDirectory = this.MusicFolder;
            DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                FileInfo info = new FileInfo(dlg.FileName);
                if (info.Exists)
                {
                    current_music.Text = dlg.FileName;
                    this.MusicFolder = info.DirectoryName;
                }
            }
        }
    }
}
