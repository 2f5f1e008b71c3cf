using System;
using System.Globalization;

namespace Nokia.NokiaPhotos.Controls
{
    /// <summary>
    /// Date arithmetic of the MonthCalendar grid: 6 rows of 7 days, the first row starting on the
    /// first day of the week on or before the 1st of the displayed month.
    /// </summary>
    public static class CalendarDataGenerator
    {
        public const int Rows = 6;

        public static DateTime GetFirstDisplayedDate(int year, int month, DayOfWeek firstDayOfWeek)
        {
            DateTime first = new DateTime(year, month, 1);
            int back = ((int)first.DayOfWeek - (int)firstDayOfWeek + 7) % 7;
            return first.AddDays(-back);
        }

        /// <summary>
        /// Week number of grid row rowNumber (0-5) of the month year/month, or -1 when no day of
        /// that row lies between firstDate and lastDate.
        /// </summary>
        public static int GetWeekNumber(int year, int month, DayOfWeek firstDayOfWeek, CalendarWeekRule rule, int rowNumber, DateTime firstDate, DateTime lastDate)
        {
            if (rowNumber < 0 || rowNumber >= Rows)
                return -1;
            DateTime rowStart = GetFirstDisplayedDate(year, month, firstDayOfWeek).AddDays(7 * rowNumber);
            DateTime rowEnd = rowStart.AddDays(6);
            if (rowEnd < firstDate.Date || rowStart > lastDate)
                return -1;
            // The week is the one of the row's first day inside the range.
            DateTime day = rowStart < firstDate.Date ? firstDate.Date : rowStart;
            return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(day, rule, firstDayOfWeek);
        }
    }
}
