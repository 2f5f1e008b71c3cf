/*
 * Picks a style from the main window's resources for each source tree item by its position, so the
 * first, last and only entries of the top-level list can be drawn differently from the rest.
 */
using System.Windows;
using System.Windows.Controls;

using Nokia.NokiaPhotos.Data;

namespace Nokia.NokiaPhotos.Converters
{
    public class MainTreeItemStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            ItemsControl ic = ItemsControl.ItemsControlFromItemContainer(container);
            // Items nested under another tree item always get the plain style, whatever their
            // position.
            if (ic is TreeViewItem)
            {
                return NPUIGlobals.MainWindow.FindResource("SourceTreeItemStyle") as Style;
            }

            // A single top-level item is both first and last, so it gets the combined
            // first-and-last style.
            if (ic.Items.Count == 1)
            {
                return NPUIGlobals.MainWindow.FindResource("FirstLastSourceTreeItemStyle") as Style;
            }

            if (item == ic.Items[0])
            {
                return NPUIGlobals.MainWindow.FindResource("FirstSourceTreeItemStyle") as Style;
            }
            else if (item == ic.Items[ic.Items.Count-1])
            {
                return NPUIGlobals.MainWindow.FindResource("LastSourceTreeItemStyle") as Style;
            }
            else
            {
                return NPUIGlobals.MainWindow.FindResource("SourceTreeItemStyle") as Style;
            }

        }
    }
}
