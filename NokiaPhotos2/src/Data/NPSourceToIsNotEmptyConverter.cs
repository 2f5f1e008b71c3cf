/*
 * WPF value converter from a source item to a bool: false only when the item holds exactly one
 * object and that object is empty, otherwise true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// Convert NPSourceItem to boolean - check for empty
    /// </summary>

    public class NPSourceToIsNotEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws unless the binding target type is bool.
            if (targetType != typeof(bool))
                throw new ArgumentException("Invalid argument type. Double expected.");

            NPSourceItem nrc = value as NPSourceItem;
            if (nrc != null && nrc.Objects != null && nrc.Objects.Count == 1)
            {
                // Example: one object whose IsEmpty is true gives false; zero or two objects, or a
                // non-source value, give true.
                return !nrc.Objects[0].IsEmpty;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
