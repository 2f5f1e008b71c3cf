/*
 * Lets the user pick a video type and an aspect ratio, and reports them through three read-only
 * properties that the caller reads after the dialog closes. The combo box index is cast straight
 * to ETalmedorFormat, so the order of the entries added sets the format values.
 */
using System;
using System.Windows.Controls;
using VeltaDex;
using Nokia.PCFramework.UI.Windows;

namespace ElteVia
{
    /// <summary>
    /// Interaction logic for SaveDialog.xaml
    /// </summary>
    public partial class SaveDialog : NDialog
    {
        TalmedorGenerator m_spTalmedor = null;
        ETalmedorFormat _format;
        /// <summary>
        /// Stays Normal unless OnSave runs.
        /// </summary>
        EAspectRatio _aspectRatio = EAspectRatio.Normal;
        bool _saveTalmedor = false;
        
        public SaveDialog(TalmedorGenerator spTalmedor)
        {
            m_spTalmedor = spTalmedor;

            InitializeComponent();

            ComboBoxItem[] item = null;
            item = new ComboBoxItem[13];
            for (int i = 0; i < 13; i++)
            {
                item[i] = new ComboBoxItem();
            }

                //the order is different from the enum order
                //which is used for query rendering format.
            item[11].Content = "1080p full high definition";
            item[12].Content = "1080i full high definition";
            item[5].Content = "480p NTSC standard definition";
            item[6].Content = "480i NTSC standard definition";
            item[7].Content = "576p PAL enhanced definition";
            item[8].Content = "576i PAL enhanced definition";
            item[9].Content = "720p high definition";
            item[10].Content = "720i high definition";
            item[4].Content = "DVD (NTSC)";
            item[3].Content = "DVD (PAL)";
            // Strips the size placeholder from the localized labels, since no size is shown here.
            item[1].Content = LocalizedString.GetString("IDS_SAVE_OPTION2").Replace("(%.2f MB)", "");
            item[0].Content = LocalizedString.GetString("IDS_SAVE_OPTION3").Replace("(%.2f MB)", "");
            item[2].Content = LocalizedString.GetString("IDS_SAVE_OPTION1").Replace("(%.2f MB)", "");
			
            // Only the first three entries are added, each tagged with its own index.
            for (int i = 0; i < 3; i++)
            {
                item[i].Tag = i;
               comboVideoType.Items.Add(item[i]);
            }
            // _format is still its default here, which casts to 0, so the first entry starts
            // selected.
            comboVideoType.SelectedIndex = (int)_format;
        }

        private void OnVideoTypeChanged(object sender, EventArgs e)
        {
        }

        private void OnSave(object sender, EventArgs e)
        {
            // Entry position becomes the format value; with no selection SelectedIndex is -1 and
            // is cast as is.
            _format = (ETalmedorFormat)comboVideoType.SelectedIndex;

            bool? rbResult = radioAspectNormal.IsChecked;

            // IsChecked is nullable; only true gives Normal, while false or null gives Widescreen.
            if (rbResult == true && rbResult != null)
            {
                _aspectRatio = EAspectRatio.Normal;
            }
            else
            {
                _aspectRatio = EAspectRatio.Widescreen;
            }
            
            // Only Save sets this; Cancel or closing the window leaves it false, so the caller can
            // tell the choices were confirmed.
            _saveTalmedor = true;
            Close();
        }

        private void OnCancel(object sender, EventArgs e)
        {
            Close();
        }

        public bool SaveTalmedor { get { return _saveTalmedor; } }
        public EAspectRatio AspectRatio { get { return _aspectRatio; } }
        public ETalmedorFormat Format { get { return _format; } }
    }
}
