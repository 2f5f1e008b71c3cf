/*
 * Turns a value, a minimum and a maximum into a point on a circle for a circular progress gauge.
 * The radius comes from the converter parameter, and the circle is centred at (10, 10).
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Nokia.NokiaPhotos.Converters
{
    //! Converter for calculating the Point for a gauge in the circular progress indicator based on a value, a min and a max value
    public class ValueMinMaxToPointConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double value = (double)values[0];

            double min = (double)values[1];

            double max = (double)values[2];

            double width = System.Convert.ToDouble(parameter);

            // The minimum is not subtracted from value. For example, value 25 with min 0 and max
            // 100 gives 90 degrees.
            double ratio = value / (max - min) * 360;

            // A full sweep is held just short of a whole turn, so the end point does not land
            // exactly on the start point.
            if (ratio == 360)
            {
                ratio = 359.999;
            }

            // The 90 degree offset puts zero at (10, 10 + width), below the centre on WPF's
            // downward y axis. For example, 25 of 0–100 with width 8 becomes 180 degrees, giving
            // (2, 10).
            ratio += 90;
            ratio = ratio * Math.PI / 180;

            double x = 10 + width * Math.Cos(ratio);
            double y = 10 + width * Math.Sin(ratio);

            return new Point(x, y);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

        #endregion
    }
}
