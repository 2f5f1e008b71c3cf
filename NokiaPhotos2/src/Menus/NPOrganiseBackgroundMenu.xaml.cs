using System.Windows.Controls;

namespace Nokia.NokiaPhotos.Menus
{
    /// <summary>
    /// Context menu of the organise view's background.
    /// </summary>
    public partial class NPOrganiseBackgroundMenu : UserControl
    {
        public NPOrganiseBackgroundMenu()
        {
            InitializeComponent();
        }
    }
}
