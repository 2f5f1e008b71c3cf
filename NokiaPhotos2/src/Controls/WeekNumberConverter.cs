using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Nokia.NokiaPhotos.Controls
{
    #region WeekNumberConverter

    /// <summary>
    /// The week number calculator uses a combination of day, month and year to
    /// calculate which week number should be used. The DateTime object alone
    /// does not know which day of the displayed week is meant. To obtain the day we
    /// need to use an additional parameter. This parameter is passed in via the
    /// ConverterParameter.
    /// </summary>
    public sealed class WeekNumberConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// Converts the first day of the week and a date into a week number.
        /// </summary>
        /// <param name="values">The values to convert, firstly a DayOfWeek and the second value should be a DateTime.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">The day converter number 1..7.</param>
        /// <param name="culture">The culture for the converter.</param>
        /// <returns>The week number, or -1 if it cannot be computed.</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            if (values.Length != 2)
            {
                throw new ArgumentException("Wrong argument number.");
            }

            // Values of the wrong type yield -1, while a null array or a count other than 2
            // throws.
            if (values[0] is DayOfWeek && values[1] is DateTime)
            {
                DayOfWeek firstDayOfWeek = (DayOfWeek)values[0];
                DateTime dayButtonDateTime = (DateTime)values[1];
                // A null or non-numeric parameter throws instead of yielding -1.
                int converterDayNumber = Int32.Parse((string)parameter, System.Globalization.CultureInfo.InvariantCulture);

                DateTime displayedDateTime = new DateTime(dayButtonDateTime.Year, dayButtonDateTime.Month, 1);
                // The range runs from midnight on the 1st to the last second of the month, e.g.
                // 23:59:59 on day 30 of a 30-day month.
                DateTime displayedLastDateTime = displayedDateTime.AddMonths(1).AddSeconds(-1);
                // The week rule comes from the culture passed in.
                int weekNumber = CalendarDataGenerator.GetWeekNumber(
                    dayButtonDateTime.Year,
                    dayButtonDateTime.Month,
                    firstDayOfWeek,
                    culture.DateTimeFormat.CalendarWeekRule,
                    converterDayNumber,
                    displayedDateTime,
                    displayedLastDateTime);

                // A -1 from GetWeekNumber falls through to the same -1 below.
                if (weekNumber != -1)
                {
                    return weekNumber;
                }
            }
            return -1;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="value">NA</param>
        /// <param name="targetType">NA</param>
        /// <param name="parameter">NA</param>
        /// <param name="culture">NA</param>
        /// <returns>Always null.</returns>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // We are not going to support going back.
            return null;
        }

        #endregion


    }
    #endregion

}
