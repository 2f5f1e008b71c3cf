/*
 * User control for the timeline background menu; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;

namespace Nokia.NokiaPhotos.Menus
{
    public partial class NPTimelineBackgroundMenu : System.Windows.Controls.UserControl
    {
        #region Constructor/Destructor
        public NPTimelineBackgroundMenu()
        {
            InitializeComponent();
        }
        #endregion
    }
}
