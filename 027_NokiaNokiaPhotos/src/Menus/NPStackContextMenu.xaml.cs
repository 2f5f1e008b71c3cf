using System.Windows;
using System.Windows.Controls;
using Nokia.NokiaPhotos.ViewModels.Filtering;
using Nokia.NokiaPhotos.ViewModels.Adaptors;
using Nokia.NokiaPhotos.HelperClasses;

namespace Nokia.NokiaPhotos.Menus
{
    /// <summary>
    /// Interaction logic for NPStackContextMenu.xaml
    /// </summary>
    public partial class NPStackContextMenu : UserControl
    {
        public NPStackContextMenu()
        {
            // Builds the Menu and its named items from the XAML, so SlideShowMenu and the other
            // fields are null until this runs.
            InitializeComponent();
        }
    }
}
