/*
 * WPF user control code-behind whose constructor only loads the layout declared in its paired XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Nokia.NokiaPhotos.Menus
{
    /// <summary>
    /// Interaction logic for NPStackContextMenu.xaml
    /// </summary>
    public partial class NPStackContextMenu : UserControl
    {
        public NPStackContextMenu()
        {
            // Builds the XAML-declared element tree; without this call the control has no content.
            InitializeComponent();
        }
    }
}
