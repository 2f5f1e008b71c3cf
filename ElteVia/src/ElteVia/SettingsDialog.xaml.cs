/*
 * Dialog that edits a generator's save settings and its title and credits cut scenes. The caller
 * first assigns SaveSettings, TitleInfo and CreditsInfo, whose setters fill the controls. It then
 * shows the dialog and reads the same properties back once it closes. The font and picture
 * handlers only change the dialog's private font and background fields and tick the matching check
 * box. OnOK is the only place that writes control values back into the settings objects.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using System.IO;
using Nokia.PCFramework.UI.Windows;
using Nokia.PCFramework.UI.Controls;
using VeltaDex;

namespace ElteVia
{
    /// <summary>
    /// Interaction logic for SettingsDialog.xaml
    /// </summary>
    public partial class SettingsDialog : NDialog
    {
        TalmedorGenerator m_spTalmedor;
        /// <summary>
        /// A null title or credits object means that cut scene is off; OnOK recreates or clears it
        /// from the check box.
        /// </summary>
        TalmedorCutSceneSettingsClass _titleInfo;
        TalmedorCutSceneSettingsClass _creditsInfo;
        TalmedorSaveSettingsClass _saveSettings;
        /// <summary>
        /// Chosen fonts and background paths wait here until OnOK copies them into the cut-scene
        /// objects.
        /// </summary>
        String _titleFont = "";
        String _titleBackground = "";
        String _creditsFont = "";
        String _creditsBackground = "";

        public SettingsDialog(TalmedorGenerator spTalmedor)
        {
            m_spTalmedor = spTalmedor;
            InitializeComponent();
            _levelSlider.Minimum = 0.0;
            _levelSlider.Maximum = 1.0;
            _secsText.Minimum = 0;
            _secsText.Maximum = 59;
            _minsText.Minimum = 0;
            _minsText.Maximum = 120;
            // Both spinners share one handler so the total duration is checked whichever part
            // changes.
            _secsText.ValueChanged += new RoutedPropertyChangedEventHandler<decimal>(_duration_Changed);
            _minsText.ValueChanged += new RoutedPropertyChangedEventHandler<decimal>(_duration_Changed);
            // The check box text is the localized string with its "(%s)" placeholder removed.
            this._bestCheck.Content = LocalizedString.GetString("IDS_USE_VIDEO_DURATION").Replace("(%s)", "");
        }

		#region Handlers
		private void _duration_Changed(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // Keeps the total at least five seconds only while minutes is zero: 0 min 3 s becomes
            // 0 min 5 s, but 1 min 3 s stays.
            if (_minsText.Value == 0 && _secsText.Value < 5)
                _secsText.Value = 5;
        }

        void OnOK(object sender, EventArgs e)
        {
            // A user duration over 30 minutes needs confirmation. Cancel returns before anything
            // is written, and the dialog stays open.
            if (_userCheck.IsChecked == true && _minsText.Value > 30)
            {
                String msg = LocalizedString.GetString("IDS_MAKE_MV_TOOLONG3");
                // The split falls just after the first "%d", so minutes fill the first placeholder
                // and seconds the second: "%d min %d s" becomes "%d" and " min %d s".
                int pos = msg.IndexOf("%d") + 2;
                String part1 = msg.Substring(0, pos);
                String part2 = msg.Substring(pos, msg.Length - pos);
                part1 = part1.Replace("%d", _minsText.Value.ToString());
                part2 = part2.Replace("%d", _secsText.Value.ToString());
                NMessageBoxResult result = NMessageBox.Show(this, part1 + part2,
                    LocalizedString.GetString("IDS_BASIC_APPTITLE"),
                    NMessageBoxButtons.OKCancel,
                    NMessageBoxIcon.Warning,
                    NMessageBoxDefaultButton.Button1);
                if (result != NMessageBoxResult.OK)
                {
                    return;
                }
            }
            if (this._titleCheck.IsChecked == true)
            {
                // An existing object is reused, so only its text, font and background are
                // overwritten.
                if (_titleInfo == null)
                    _titleInfo = new TalmedorCutSceneSettingsClass();
                _titleInfo.Text = _titleText.Text;
                _titleInfo.FontName = _titleFont;
                _titleInfo.BackgroundImage = _titleBackground;
            }
            else
                _titleInfo = null;

            if (this._creditsCheck.IsChecked == true)
            {
                if (_creditsInfo == null)
                    _creditsInfo = new TalmedorCutSceneSettingsClass();
                _creditsInfo.Text = _creditsText.Text;
                _creditsInfo.FontName = _creditsFont;
                _creditsInfo.BackgroundImage = _creditsBackground;
            }
            else
                _creditsInfo = null;

            // The duration options are tested in this order. If none is ticked, DurationType keeps
            // its old value.
            if (_fitCheck.IsChecked == true)
                _saveSettings.DurationType = EDurationType.EDurationFit;
            else if (_bestCheck.IsChecked == true)
                _saveSettings.DurationType = EDurationType.EDurationPreffered;
            else if (_userCheck.IsChecked == true)
            {
                _saveSettings.DurationType = EDurationType.EDurationUser;
                // Stored as total seconds: 2 min 30 s gives 150. It is only written for the user
                // option.
                _saveSettings.UserTalmedorDuration = (float)((_secsText.Value + 60 * _minsText.Value));
            }
            // _saveSettings must already have been set through SaveSettings, since it is
            // dereferenced here.
            _saveSettings.AudioSyncLevel = (float)_levelSlider.Value;
            // The dialog closes without setting a result, so the caller reads the properties
            // afterwards.
            Close();
        }

        void OnCancel(object sender, EventArgs e)
        {
            Close();
        }

        void OnFontTitle(object sender, EventArgs e)
        {
            System.Windows.Forms.FontDialog dlg = new System.Windows.Forms.FontDialog();
            // Preselects the current font at 12 points. Only the family name is kept, and size and
            // style are dropped.
            if (_titleFont.Length > 0)
            {
                dlg.Font = new System.Drawing.Font(_titleFont, 12);
            }
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _titleText.FontFamily = new System.Windows.Media.FontFamily(dlg.Font.Name);
                _titleFont = dlg.Font.Name;
                // Picking a font turns the title cut scene on.
                this._titleCheck.IsChecked = true;
            }
        }
        void OnPictureTitle(object sender, EventArgs e)
        {
            String file = CGeneralUtils.OpenSingleImage();
            // An empty path is treated as no image chosen, and nothing changes.
            if (file.Length > 0)
            {
                _titleBackground = file;
                this._titleCheck.IsChecked = true;
                // The label shows only the file name, while the full path is kept for saving.
                this._titlePicLabel.Content = Path.GetFileName(_titleBackground);
            }
        }

        /// <summary>
        /// Works like OnFontTitle but for the credits text, font and check box.
        /// </summary>
        void OnFontCredits(object sender, EventArgs e)
        {
            System.Windows.Forms.FontDialog dlg = new System.Windows.Forms.FontDialog();
            if (_creditsFont.Length > 0)
            {
                dlg.Font = new System.Drawing.Font(_creditsFont, 12);
            }
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _creditsText.FontFamily = new System.Windows.Media.FontFamily(dlg.Font.Name);
                _creditsFont = dlg.Font.Name;
                this._creditsCheck.IsChecked = true;
            }
        }

        /// <summary>
        /// Works like OnPictureTitle but for the credits background and label.
        /// </summary>
        void OnPictureCredits(object sender, EventArgs e)
        {
            String file = CGeneralUtils.OpenSingleImage();
            if (file.Length > 0)
            {
                _creditsBackground = file;
                this._creditsCheck.IsChecked = true;
                this._creditsPicLabel.Content = Path.GetFileName(_creditsBackground);
            }
        }
		#endregion

		#region Properties
		public TalmedorSaveSettingsClass SaveSettings 
        {
            set
            {
                _saveSettings = value;

                // All three options are cleared before one is ticked. Any unknown duration type
                // falls back to fit.
                _fitCheck.IsChecked = false;
                _bestCheck.IsChecked = false;
                _userCheck.IsChecked = false;

                switch (_saveSettings.DurationType)
                {
                    case EDurationType.EDurationFit:
                        _fitCheck.IsChecked = true;
                        break;
                    case EDurationType.EDurationPreffered:
                        _bestCheck.IsChecked = true;
                        break;
                    case EDurationType.EDurationUser:
                        _userCheck.IsChecked = true;
                        break;
                    default:
                        _fitCheck.IsChecked = true;
                        break;
                }
                // Splits total seconds for the spinners: 150 gives 30 s and 2 min, and 90.5 gives
                // 30.5 s and 1 min.
                decimal secs = (decimal)_saveSettings.UserTalmedorDuration % 60;
                decimal mins = ((decimal)_saveSettings.UserTalmedorDuration - secs) / 60;
                // These assignments fire _duration_Changed, which may raise seconds to 5 while
                // minutes is zero.
                _secsText.Value = secs;
                _minsText.Value = mins;
                _levelSlider.Value = _saveSettings.AudioSyncLevel;
            }
            get {return _saveSettings; }
        }

        public TalmedorCutSceneSettingsClass TitleInfo 
        {
            set
            {
                _titleInfo = value;

                // Null shows the localized default title and unticks the box, leaving any font or
                // background picked earlier in place.
                if (_titleInfo == null)
                {
                    _titleText.Text = LocalizedString.GetString("IDS_DEFAULT_TALMEDOR_TITLE");
                    this._titleCheck.IsChecked = false;
                }
                else
                {
                    _titleText.Text = _titleInfo.Text;
                    _titleFont = _titleInfo.FontName;
                    _titleBackground = _titleInfo.BackgroundImage;
                    // The stored font name is applied straight to the text box preview.
                    _titleText.FontFamily = new System.Windows.Media.FontFamily(_titleFont);
                    // The label is only updated when a background path exists, so otherwise it
                    // keeps its previous content.
                    if (_titleInfo.BackgroundImage != null)
                        _titlePicLabel.Content = Path.GetFileName(_titleInfo.BackgroundImage);
                    this._titleCheck.IsChecked = true;
                }
            }
            get { return _titleInfo; }                                
        }

        public TalmedorCutSceneSettingsClass CreditsInfo
        {
            set
            {
                _creditsInfo = value;

                // Null shows the localized default credits text and unticks the box.
                if (_creditsInfo == null)
                {
                    _creditsText.Text = LocalizedString.GetString("IDS_TALMEDOR_CREDITS");
                    this._creditsCheck.IsChecked = false;
                }
                else
                {
                    _creditsText.Text = _creditsInfo.Text;
                    _creditsFont = _creditsInfo.FontName;
                    _creditsBackground = _creditsInfo.BackgroundImage;
                    _creditsText.FontFamily = new System.Windows.Media.FontFamily(_creditsFont);
                    // As for the title, the label is left unchanged when there is no background
                    // path.
                    if (_creditsInfo.BackgroundImage != null)
                        _creditsPicLabel.Content = Path.GetFileName(_creditsInfo.BackgroundImage);
                    this._creditsCheck.IsChecked = true;
                }
            }
            get { return _creditsInfo; }
        }

		#endregion
    }
}
