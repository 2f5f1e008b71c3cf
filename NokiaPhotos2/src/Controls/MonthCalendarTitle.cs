using System.Windows.Controls;
using System.Windows;

namespace Nokia.NokiaPhotos.Controls
{
    /// <summary>
    /// This class represent the title for the <see cref="Weekday"/> panel
    /// in the <see cref="MonthlyCollectionsView"/>.
    /// </summary>
    public class MonthCalendarTitle : Control
    {
        #region Constructor
        /// <summary>
        /// The constructor.
        /// </summary>
        static MonthCalendarTitle()
        {
            // Keys the default style to this type so WPF finds its template in theme resources;
            // otherwise the control renders nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarTitle),
                new FrameworkPropertyMetadata(typeof(MonthCalendarTitle)));
        }
        #endregion
    }
}
