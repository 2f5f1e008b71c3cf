using System.Windows;

namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>
    /// Date Time selection changed event definition
    /// </summary>
    public class DateTimeSelectedChangedRoutedEventArgs : DateSelectedChangedRoutedEventArgs
    {
        /// <summary>
        /// DateTimeSelectedChangedRoutedEventArgs constructor
        /// </summary>
        /// <param name="routedEvent">Routed event</param>
        public DateTimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }
    }
}
