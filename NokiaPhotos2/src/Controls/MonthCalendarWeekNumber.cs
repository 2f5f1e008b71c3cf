namespace Nokia.NokiaPhotos.Controls
{
    #region Using Directives
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    #endregion

    /// <summary>
    /// Week number cell of the month calendar.
    /// </summary>
    public class MonthCalendarWeekNumber : Control
    {
        #region Constructors (1) 

        /// <summary> 
        /// Static constructor to register the default style key. 
        /// </summary> 
        static MonthCalendarWeekNumber()
        {
            // Without this override the control would keep the base Control style key and so never
            // pick up a template keyed to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarWeekNumber), new FrameworkPropertyMetadata(typeof(MonthCalendarWeekNumber)));
        }

        #endregion Constructors 
    }
}
