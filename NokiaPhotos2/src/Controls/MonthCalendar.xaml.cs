/*
 * Shows one month as a grid of day items, with a week number beside each row, and lets the user
 * pick a day. DisplayMonth and SelectedDate both lead into Fill, which rebuilds every day item and
 * week label from scratch using the current culture's first day of week and week rule. A clicked
 * day comes back through OnDaySelected into SelectedDate, which moves the display to that month
 * and raises DateSelectionChanged. The _filling flag stops Fill's own selection changes from
 * looping back into that path.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Nokia.NokiaPhotos.Controls
{
    /// <summary>
    /// One month of days to pick a date from, with week numbers and previous/next month buttons.
    /// Selecting a day sets SelectedDate and raises DateSelectionChanged.
    /// </summary>
    public partial class MonthCalendar : UserControl
    {
        /// <summary>
        /// Always the first day of the shown month at midnight, because the DisplayMonth setter
        /// truncates any date it gets.
        /// </summary>
        private DateTime _displayMonth;
        private DateTime? _selectedDate;
        /// <summary>
        /// True only while Fill rebuilds the items, so OnDaySelected ignores the selection changes
        /// that clearing and reselecting them raise.
        /// </summary>
        private bool _filling;

        public event DateSelectionChangedEventHandler DateSelectionChanged;

        public MonthCalendar()
        {
            InitializeComponent();
            DateTimeFormatInfo dtf = CultureInfo.CurrentCulture.DateTimeFormat;
            // The first header cell stands over the week numbers.
            dayHeaders.Children.Add(new MonthCalendarDayHeader());
            // Rotates the day names to start at the culture's first day of week: with Monday (1)
            // first, i = 6 gives (1 + 6) % 7 = 0, Sunday, in the last column.
            for (int i = 0; i < 7; i++)
                dayHeaders.Children.Add(new MonthCalendarDayHeader { Tag = dtf.GetShortestDayName((DayOfWeek)(((int)dtf.FirstDayOfWeek + i) % 7)) });
            DisplayMonth = DateTime.Today;
        }

        public DateTime? SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                // Setting the same value again neither refills the grid nor raises the event.
                if (_selectedDate == value)
                    return;
                DateTime? old = _selectedDate;
                _selectedDate = value;
                // A date moves the display to its month, and that refill highlights the day; null
                // only refills, which drops the highlight.
                if (value.HasValue)
                    DisplayMonth = value.Value;
                else
                    Fill();
                if (DateSelectionChanged != null)
                    DateSelectionChanged(this, new DateSelectionChangedEventArgs(old, value));
            }
        }

        public DateTime DisplayMonth
        {
            get { return _displayMonth; }
            set
            {
                _displayMonth = new DateTime(value.Year, value.Month, 1);
                Fill();
            }
        }

        private void Fill()
        {
            _filling = true;
            DateTimeFormatInfo dtf = CultureInfo.CurrentCulture.DateTimeFormat;
            title.Tag = _displayMonth.ToString("Y", CultureInfo.CurrentCulture);
            DateTime start = CalendarDataGenerator.GetFirstDisplayedDate(_displayMonth.Year, _displayMonth.Month, dtf.FirstDayOfWeek);
            // The last second of the shown month, for example March 31 23:59:59 for March, which
            // is passed to the week number calculation.
            DateTime last = _displayMonth.AddMonths(1).AddSeconds(-1);
            days.Items.Clear();
            for (int i = 0; i < 7 * CalendarDataGenerator.Rows; i++)
            {
                DateTime day = start.AddDays(i);
                MonthCalendarItem item = new MonthCalendarItem { Content = day.Day, Tag = day };
                // Days of the neighbouring months that pad the first and last rows are shown in
                // grey.
                if (day.Month != _displayMonth.Month)
                    item.Foreground = Brushes.Gray;
                days.Items.Add(item);
                // Compares only the date part, so a selected date that carries a time still
                // matches its day.
                if (_selectedDate.HasValue && _selectedDate.Value.Date == day)
                    item.IsSelected = true;
            }
            weekNumbers.Children.Clear();
            for (int row = 0; row < CalendarDataGenerator.Rows; row++)
            {
                int week = CalendarDataGenerator.GetWeekNumber(_displayMonth.Year, _displayMonth.Month, dtf.FirstDayOfWeek, dtf.CalendarWeekRule, row, _displayMonth, last);
                // A week number of -1 shows as an empty label.
                weekNumbers.Children.Add(new MonthCalendarWeekNumber { Tag = week == -1 ? "" : week.ToString(CultureInfo.CurrentCulture) });
            }
            _filling = false;
        }

        private void OnDaySelected(object sender, SelectionChangedEventArgs e)
        {
            MonthCalendarItem item = days.SelectedItem as MonthCalendarItem;
            if (_filling || item == null)
                return;
            SelectedDate = (DateTime)item.Tag;
        }

        private void OnPreviousMonth(object sender, RoutedEventArgs e)
        {
            DisplayMonth = _displayMonth.AddMonths(-1);
        }

        private void OnNextMonth(object sender, RoutedEventArgs e)
        {
            DisplayMonth = _displayMonth.AddMonths(1);
        }
    }
}
