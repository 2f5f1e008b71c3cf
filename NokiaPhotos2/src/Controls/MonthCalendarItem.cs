/*
 * A list box item for the month calendar that picks up the default style keyed to its own type and
 * overrides the right-button press with an empty body, so the base item's handling of that press
 * does not run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Nokia.NokiaPhotos.Controls
{    
    public class MonthCalendarItem : ListBoxItem
    {
        static MonthCalendarItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarItem), new FrameworkPropertyMetadata(typeof(MonthCalendarItem)));
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
        }
    }
}
