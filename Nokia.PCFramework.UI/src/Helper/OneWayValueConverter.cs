/*
 * Base class for single-value converters that only go from source to target. Subclasses supply
 * Convert, and ConvertBack always throws a UIFrameworkException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Nokia.PCFramework.UI.Helper
{
    internal abstract class OneWayValueConverter : IValueConverter
    {
        public abstract object Convert(
            object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new UIFrameworkException(new Exception("This is a one-way value converter. "
              + "ConvertBack method is not supported."));
        }
    }
}
