using System.Windows.Controls;

namespace Nokia.NokiaPhotos.Menus
{
    /// <summary>
    /// Context menu of web feed entries in the organise view.
    /// </summary>
    public partial class NPWebFeedContextMenu : UserControl
    {
        public NPWebFeedContextMenu()
        {
            InitializeComponent();
        }
    }
}
