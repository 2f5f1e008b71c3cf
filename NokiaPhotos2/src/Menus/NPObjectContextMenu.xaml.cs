using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Nokia.NokiaPhotos.Menus
{
    /// <summary>
    /// Interaction logic for NPObjectContextMenu.xaml
    /// </summary>
    public partial class NPObjectContextMenu : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public NPObjectContextMenu()
        {
            // Loads the XAML, which builds the context menu and its named items; those fields stay
            // null until this runs.
            InitializeComponent();
        }
   }
}
