
/*
 * Context menu for the detail view; its constructor only loads the XAML-defined layout through
 * InitializeComponent.
 */
namespace Nokia.NokiaPhotos.Menus
{
    /// <summary>
    /// Interaction logic for NPDetailViewContextMenu.xaml
    /// </summary>
    public partial class NPDetailViewContextMenu
    {
        #region Constructor/Destructor
        public NPDetailViewContextMenu()
        {
            InitializeComponent();
        }
        #endregion

    }
}
