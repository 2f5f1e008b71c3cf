/*
 * Gives ListView rows alternating backgrounds: the value must be the ListViewItem itself, and its
 * index in its list picks light gray (229, 229, 229) for even rows and white for odd ones, so row
 * 0 is gray and row 1 white. ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;

namespace Nokia.NokiaPhotos.XpressPrint
{
    class BackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = (ListViewItem)value;
            var listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
            var index = listView.ItemContainerGenerator.IndexFromContainer(item);
            if (index % 2 == 0)
                return new SolidColorBrush(Color.FromRgb(229, 229, 229));
            return Brushes.White;            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
