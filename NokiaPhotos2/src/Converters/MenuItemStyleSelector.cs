using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Nokia.NokiaPhotos.Data;

namespace Nokia.NokiaPhotos.Converters
{
    /// <summary>
    /// This class selectes style for the top level file menu.
    /// </summary>
    public class MenuItemStyleSelector : StyleSelector
    {
        /// <summary>
        /// Shared static cache: all menus using this selector share one cached control and its
        /// first and last indexes.
        /// </summary>
        private static ItemsControl sItemControl;
        private static int firstIndex;
        private static int lastIndex;

        /// <summary>
        /// Separators get no style; the first and last visible items get their own edge styles.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            //  IMPORTANT NOTE for using this class:
            //  ICommand.CanExecute for up/down arrow MUST BE properly implemented,
            //  including the 1st & Last items in this menu!! 
            //  That will update Visibility property accordingly, which decides
            //  the first and last visible items here.
            //

            if (item is Separator)
                return null;

            //Recalculate the first and last visible items when the items control has changed
            //or the cached last index is out of range.
            if (sItemControl != ItemsControl.ItemsControlFromItemContainer(container ) || lastIndex >= sItemControl.Items.Count)
            {
                sItemControl = ItemsControl.ItemsControlFromItemContainer(container);

                for (int i = 0; i < sItemControl.Items.Count; i++)
                {
                    // Every item must be a UIElement; any other item type gives null and then
                    // throws here.
                    if ((sItemControl.Items[i] as UIElement).Visibility != Visibility.Collapsed)
                    {
                        // If all items are collapsed, neither index changes, so older values are
                        // kept.
                        firstIndex = i;
                        break;
                    }
                }

                for (int i = sItemControl.Items.Count - 1; i >= 0; i--)
                {
                    if ((sItemControl.Items[i] as UIElement).Visibility != Visibility.Collapsed)
                    {
                        lastIndex = i;
                        break;
                    }
                }
            }

            // The first visible item is matched before the last, so a single visible item gets the
            // first style.
            if (item == sItemControl.Items[firstIndex])
            {
                return NPUIGlobals.MainWindow.FindResource("MainMenuFirstItemStyle") as Style;
            }
            else if(item == sItemControl.Items[lastIndex])
            {
                return NPUIGlobals.MainWindow.FindResource("MainMenuLastItemStyle") as Style;
            }
            else
            {
                return NPUIGlobals.MainWindow.FindResource("MainMenuItemStyle") as Style;
            }
        }
    }
}
