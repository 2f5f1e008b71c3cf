using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// Dialog explaining how to use the map
    /// </summary>
    public partial class NPHowToUseMapDialog : NPDialogBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NPHowToUseMapDialog(bool dontShowAgain)
        {
            // The checkbox exists only after InitializeComponent, so the initial value is set
            // afterwards.
            InitializeComponent();

            this.DontShowAgain = dontShowAgain;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns the value of the "dont show this dialog" checkbox
        /// </summary>
        public bool DontShowAgain
        {
            get
            {
                return cbDontShowAgain.IsChecked.Value;
            }
            set
            {
                cbDontShowAgain.IsChecked = value;
            }
        }
    }
}
