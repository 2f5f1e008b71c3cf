using System;
using System.Windows.Data;
using System.Globalization;

namespace Nokia.PCFramework.UI.Controls
{
    internal class HandLengthConverter : IMultiValueConverter
    {

        public double PercentageToSubtract { get; set; }

        /// <summary>
        /// The hand length comes from the smaller side: 200 by 100 with PercentageToSubtract 20
        /// gives 100, halved to 50, minus 10, so 40. values[0] and values[1] must be boxed doubles
        /// or the cast throws.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            double actualHeight = (double)values[0];
            double actualWidth = (double)values[1];
            double min = (actualWidth > actualHeight) ? actualHeight : actualWidth;
            double max = min / 2.0f; // Since the alarm clock hand is rotated from its 
            // center, we need to halve it.

            double sub = PercentageToSubtract / 100; // The fraction to subtract
            double actualToSubtract = sub * max; // The actual amount to subtract
            if (max == 0.0f)
                return 0.0; // Since the hands are not visible at 0*0 size
            return max - actualToSubtract;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new UIFrameworkException(new NotImplementedException());
        }
    }
}
