/*
 * Turns an integer step count into a rotation angle in degrees, so that step zero sits at -90.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Nokia.PCFramework.UI.Controls
{
    internal class AngleConverter : IValueConverter
    {
        public int Units { get; set; }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Integer division: with Units 12 each step is 30, so 3 gives 0. Units 0 throws.
            return ((int)value) * (360 / Units) - 90;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new UIFrameworkException(new NotImplementedException());
        }
    }
}
