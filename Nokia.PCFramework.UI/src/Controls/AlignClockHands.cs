/*
 * Halves a bound double, so 120.0 becomes 60.0. The reverse conversion is refused with a
 * UIFrameworkException.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Nokia.PCFramework.UI.Controls
{
    internal class AlignClockHands : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The boxed value must be a double; an int or null makes this cast throw.
            return ((double)value) / 2;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new UIFrameworkException(new NotImplementedException());
        }
    }
}
