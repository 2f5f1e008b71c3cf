using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace Nokia.NokiaPhotos.Converters
{
    /// <summary>
    /// ValueConverter used to convert the scale factor for the zoom in the DetailView.
    /// </summary>
    class DetailViewZoomValueConverter : IValueConverter
    {
        /// <summary>
        /// Maps the slider range 0..100 to a zoom scale of 1..5. For example, 0 gives 1, 50 gives 3
        /// and 100 gives 5.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(double))
            {
                //Invalid argument, double expected
                throw new ArgumentException("Invalid argument type. Double expected.");
            }

            // value must be a boxed double, or the cast throws.
            double doubleValue = (double)value;
            if (doubleValue > 100 || doubleValue < 0)
            {
                //Value must be between 0 and 100
                throw new ArgumentException("Invalid argument. A value between 0 and 100 expected.");
            }

            // Every 25 slider steps add 1 to the scale. For example, 25 gives 2.
            double newValue = 1 + doubleValue / 25;

            return newValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(double))
            {
                //Invalid argument, double expected
                throw new ArgumentException("Invalid argument type. Double expected.");
            }

            double doubleValue = (double)value;
            if (doubleValue < 1 || doubleValue > 5)
            {
                //Value must be between 1 and 5
                throw new ArgumentException("Invalid argument. A value between 1.0 and 5.0 expected.");
            }

            // This is the inverse of Convert. For example, a scale of 3 gives (3 - 1) * 25 = 50.
            double newValue = (doubleValue - 1) * 25;

            return newValue;
        }
    }
}
