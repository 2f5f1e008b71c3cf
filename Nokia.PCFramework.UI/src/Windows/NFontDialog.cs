/*
 * Forwards a dialog-style API to an internal FontChooser window. The font properties pass through
 * both ways, and ShowDialog reports the window's DialogResult after it closes.
 * SetPropertiesFromObject can preload the chooser from an existing element before it is shown, and
 * ApplyPropertiesToObject can copy the choice back afterwards.
 */
using System.Security.Permissions;
using System.Windows;
using System.Windows.Media;

namespace Nokia.PCFramework.UI.Windows
{
    public class NFontDialog
    {
        FontChooser objFontDialog;
        #region Constructor
        public NFontDialog()
        {
            objFontDialog = new FontChooser();
            
        }
        #endregion
        #region Methods
        public bool? ShowDialog()
        {
            objFontDialog.ShowDialog();

            // The value is read after the modal call returns, so it reflects how the window was
            // closed and may be null.
            return objFontDialog.DialogResult;
        }

        public bool? ShowDialog(Window owner)
        {
            objFontDialog.Owner = owner;
            objFontDialog.ShowDialog();
            return objFontDialog.DialogResult;
        }
        public void SetPropertiesFromObject(DependencyObject obj)
        {
            objFontDialog.SetPropertiesFromObject(obj);
        }
        public void ApplyPropertiesToObject(DependencyObject obj)
        {
            objFontDialog.ApplyPropertiesToObject(obj);
        }
        #endregion
        #region Properties
        public string PreviewSampleText
        {
            get { return objFontDialog.PreviewSampleText; }
            set { objFontDialog.PreviewSampleText = value; }
        }
        public FontFamily SelectedFontFamily
        {
            get { return objFontDialog.SelectedFontFamily; }
            set { objFontDialog.SelectedFontFamily = value; }
        }
        public System.Windows.FontWeight SelectedFontWeight
        {
            get { return objFontDialog.SelectedFontWeight; }
            set { objFontDialog.SelectedFontWeight = value; }
        }
        public System.Windows.FontStyle SelectedFontStyle
        {
            get { return objFontDialog.SelectedFontStyle; }
            set { objFontDialog.SelectedFontStyle = value; }
        }
        public System.Windows.FontStretch SelectedFontStretch
        {
            get { return objFontDialog.SelectedFontStretch; }
            set { objFontDialog.SelectedFontStretch = value; }
        }
        public double SelectedFontSize
        {
            get { return objFontDialog.SelectedFontSize; }
            set { objFontDialog.SelectedFontSize = value; }
        }
        /// <summary>
        /// WPF font sizes are in device-independent units of 1/96 inch, and points are 1/72 inch,
        /// so the factor is 3/4: a size of 16 reads as 12 points. This property is read-only.
        /// </summary>
        public double SelecetedFontSizeinPoints
        {
            get { return objFontDialog.SelectedFontSize*3/4; }
         
        }
        public System.Windows.TextDecorationCollection SelectedTextDecorations
        {
            get { return objFontDialog.SelectedTextDecorations; }
            set { objFontDialog.SelectedTextDecorations = value; }
        }

        #endregion
    }
}
