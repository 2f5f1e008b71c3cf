using System;
using System.Windows;

namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>
    /// Date selection changed event definition
    /// </summary>
    public class DateSelectedChangedRoutedEventArgs : RoutedEventArgs
    {

        /// <summary>
        /// DateSelectedChangedRoutedEventArgs constructor
        /// </summary>
        /// <param name="routedEvent">Routed event</param>
        public DateSelectedChangedRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        { }

        /// <summary>
        /// Gets or sets the new date.
        /// </summary>
        public DateTime NewDate { get; set; }

        /// <summary>
        /// Gets or sets the old date.
        /// </summary>
        public DateTime OldDate { get; set; }
    }
}
