/*
 * Base class for multi-value converters that only go from sources to target. Subclasses supply
 * Convert, and ConvertBack always throws a UIFrameworkException wrapping a plain Exception.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Nokia.PCFramework.UI.Helper
{
    internal abstract class OneWayMultiValueConverter : IMultiValueConverter
    {
        public abstract object Convert(
            object[] values, Type targetType, object parameter,
            CultureInfo culture);

        public object[] ConvertBack(
            object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new UIFrameworkException(new Exception("This is a one-way value converter. "
              + "ConvertBack method is not supported."));
        }
    }
}
