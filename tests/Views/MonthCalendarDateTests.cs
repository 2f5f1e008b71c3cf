using System;
using System.Globalization;
using Nokia.NokiaPhotos.Controls;
using Xunit;

namespace NokiaPhotos.Tests.Views
{
    // The date rules of the go-to-date calendar (MonthCalendar over CalendarDataGenerator): a
    // 6x7 grid that starts on the first day of the week on or before the 1st, and the week number
    // beside each row that WeekNumberConverter shows.
    public class MonthCalendarDateTests
    {
        private static int Week(int year, int month, DayOfWeek first, CalendarWeekRule rule, int row)
        {
            DateTime start = new DateTime(year, month, 1);
            return CalendarDataGenerator.GetWeekNumber(year, month, first, rule, row, start, start.AddMonths(1).AddSeconds(-1));
        }

        [Fact]
        public void GridStartsOnTheFirstDayOfTheWeekOnOrBeforeTheFirst()
        {
            // 1 Jan 2027 is a Friday.
            Assert.Equal(new DateTime(2026, 12, 28), CalendarDataGenerator.GetFirstDisplayedDate(2027, 1, DayOfWeek.Monday));
            Assert.Equal(new DateTime(2026, 12, 27), CalendarDataGenerator.GetFirstDisplayedDate(2027, 1, DayOfWeek.Sunday));
            // A month starting on the first day of the week starts the grid on the 1st.
            Assert.Equal(new DateTime(2027, 2, 1), CalendarDataGenerator.GetFirstDisplayedDate(2027, 2, DayOfWeek.Monday));
        }

        [Fact]
        public void RowsGetTheWeekOfTheirFirstDayInTheMonth()
        {
            // January 2027, weeks from Monday, first four-day week: 1-3 Jan still belong to the
            // last week of 2026, so the first row counts from the 1st, not from 28 Dec.
            Assert.Equal(53, Week(2027, 1, DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek, 0));
            Assert.Equal(1, Week(2027, 1, DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek, 1));
            Assert.Equal(4, Week(2027, 1, DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek, 4));
            // Under the first-day rule the same row is week 1.
            Assert.Equal(1, Week(2027, 1, DayOfWeek.Monday, CalendarWeekRule.FirstDay, 0));
        }

        [Fact]
        public void RowsOutsideTheMonthHaveNoWeekNumber()
        {
            // February 2027 from Monday fills exactly four rows; rows 4 and 5 are all March.
            Assert.Equal(8, Week(2027, 2, DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek, 3));
            Assert.Equal(-1, Week(2027, 2, DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek, 4));
            Assert.Equal(-1, Week(2027, 2, DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek, 6));
        }
    }
}
