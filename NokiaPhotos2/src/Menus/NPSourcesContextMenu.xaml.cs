/*
 * Code-behind for a user control whose content is defined entirely in XAML.
 */
namespace Nokia.NokiaPhotos.Menus {
    public partial class NPSourcesContextMenu : System.Windows.Controls.UserControl {
        
        public NPSourcesContextMenu() {
            // Loads the markup; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
