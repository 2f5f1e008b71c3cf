/*
 * Borderless, fixed-size window kept out of the taskbar. Its content is whatever element is
 * placed, through Child, in the MainBorder defined in its markup; setting Child replaces what was
 * shown.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElteVia.Dialogs
{
    public partial class PreviewDialog : Window
    {
        public PreviewDialog()
        {
            InitializeComponent();

            AllowsTransparency = false;
            ShowInTaskbar = false;
            WindowStyle = System.Windows.WindowStyle.None;
            ResizeMode = System.Windows.ResizeMode.NoResize;
        }

        public UIElement Child
        {
            get
            {
                return (MainBorder.Child);
            }
            set
            {
                MainBorder.Child = value;
            }
        }
    }
}
