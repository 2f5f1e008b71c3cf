using System;

namespace Nokia.NokiaPhotos.Controls
{
    /// <summary>
    /// Arguments of MonthCalendar.DateSelectionChanged: the date selected before and after.
    /// </summary>
    public class DateSelectionChangedEventArgs : EventArgs
    {
        public DateSelectionChangedEventArgs(DateTime? oldDate, DateTime? newDate)
        {
            OldDate = oldDate;
            NewDate = newDate;
        }

        public DateTime? OldDate { get; private set; }
        public DateTime? NewDate { get; private set; }
    }
}
