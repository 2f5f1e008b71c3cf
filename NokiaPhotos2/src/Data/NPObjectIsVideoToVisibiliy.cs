/*
 * Converts an NPObject to a Visibility for one-way bindings, showing it only for video items; the
 * parameter strip lets video items whose file is missing still show, and ConvertBack is not
 * supported.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Nokia.NokiaPhotos.Data
{
    public class NPObjectIsVideoToVisibiliy : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any target type other than Visibility throws instead of returning a fallback value.
            if (targetType != typeof(Visibility))
                throw new ArgumentException("Invalid argument type. Visibility expected.");
            NPObject npo = value as NPObject;
            if (npo != null && npo.Item != null)
                if (!npo.FileMissing || (parameter != null && parameter.ToString() == "strip"))
                {
                    // Uses the same test as NPObjectContainer: a non-empty ItemType that contains
                    // video. A null or non-NPObject value, or a missing file without strip, falls
                    // through to Collapsed.
                    if (npo.Item.Properties.KeyExists("ItemType", "http://sw.nokia.com/MdE"))
                    {
                        string s = (string)(npo.Item.Properties["ItemType", "http://sw.nokia.com/MdE"]);
                        if (s.Length > 0 && s.Contains("video"))
                        {
                            return Visibility.Visible;
                        }
                    }
                }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
