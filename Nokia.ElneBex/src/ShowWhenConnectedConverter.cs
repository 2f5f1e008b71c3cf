/*
 * Turns an int binding value into Visibility: values above 1 show the element, and 1, 0 or
 * negatives collapse it. A value that is not a boxed int throws, and ConvertBack is unsupported,
 * so the binding works one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Nokia.ElneBex {
    public class ShowWhenConnectedConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return (int)value > 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
