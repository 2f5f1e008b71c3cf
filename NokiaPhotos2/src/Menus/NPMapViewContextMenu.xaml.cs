using System.Windows.Controls;

namespace Nokia.NokiaPhotos.Menus
{
    /// <summary>
    /// Context menu of the map view (NPMapViewContextMenu.cs is the compiled form of this XAML and
    /// stays out of the build).
    /// </summary>
    public partial class NPMapViewContextMenu : UserControl
    {
        public NPMapViewContextMenu()
        {
            InitializeComponent();
        }
    }
}
