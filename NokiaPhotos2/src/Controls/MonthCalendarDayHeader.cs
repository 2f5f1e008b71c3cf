namespace Nokia.NokiaPhotos.Controls
{
    #region Using Directives
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    #endregion

    /// <summary>
    /// DateTimeFormat.DayNames / Button column header.
    /// </summary>
    public class MonthCalendarDayHeader : Control
    {
        #region Constructors (1) 

        /// <summary> 
        /// Static constructor to register the default style key. 
        /// </summary> 
        static MonthCalendarDayHeader()
        {
            // Without this override the control would keep the base Control style key and so never
            // pick up a template keyed to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarDayHeader), new FrameworkPropertyMetadata(typeof(MonthCalendarDayHeader)));
        }

        #endregion Constructors 
    }
}
