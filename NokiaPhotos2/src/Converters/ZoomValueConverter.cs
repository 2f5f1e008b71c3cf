/*
 * Two WPF value converters map a zoom level from 0 to 100 to a tile size and to a label
 * visibility. Both unbox the bound value as a double and throw ArgumentException for values
 * outside 0 to 100. Neither supports converting back.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Nokia.NokiaPhotos.Converters
{
    public class ZoomValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The target type is checked first, so a binding to any property other than a Size
            // throws before the value is read.
            if (targetType != typeof(Size))
            {
                throw new ArgumentException("Invalid argument type. Double expected.");
            }

            // This is an unboxing cast, so the value must be a boxed double; a boxed int or a null
            // throws here.
            double zoom = (double)value;

            if (zoom > 100 || zoom < 0)
            {
                throw new ArgumentException("Invalid argument. A value between 0 and 100 expected.");
            }
            if (parameter != null && parameter.ToString() == "OrganiseCard")
            {
                // The height runs linearly from 64 at zoom 0 to 640 at zoom 100. For example, zoom
                // 50 gives 64 + 288 = 352, so the size is 372 by 352, since the width is always
                // the height plus 20.
                double size = System.Math.Round((double)64 + (576 * zoom / 100));

                return new Size(size * 1 + 20, size);
            }
            // Same formula without rounding, so zoom 33 gives a height of 254.08 and a width of
            // 274.08.
            double size1 = (double)64 + (576 * zoom / 100);
            return new Size(size1 * 1 + 20, size1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    
    }

    public class ZoomValue2LabelVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
            {
                throw new ArgumentException("Invalid argument type. Visibility expected.");
            }

            double zoom = (double)value;

            if (zoom > 100 || zoom < 0)
            {
                throw new ArgumentException("Invalid argument. A value between 0 and 100 expected.");
            }

            // Labels are collapsed only for zoom values below 8; from 8 up to 100 they are
            // visible.
            return (zoom < 8) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion

    }
}
