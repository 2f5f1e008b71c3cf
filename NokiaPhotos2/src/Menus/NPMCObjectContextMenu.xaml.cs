using System.Windows.Controls;

namespace Nokia.NokiaPhotos.Menus
{
    /// <summary>
    /// Context menu of items on a connected phone in the organise view.
    /// </summary>
    public partial class NPMCObjectContextMenu : UserControl
    {
        public NPMCObjectContextMenu()
        {
            InitializeComponent();
        }
    }
}
