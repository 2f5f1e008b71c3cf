/*
 * Mirror of the connected converter: values above 1 collapse the element, and anything else shows
 * it. A value that is not a boxed int throws, and ConvertBack is unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Nokia.ElneBex {
    public class ShowWhenDisconnectedConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return (int)value > 1 ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
