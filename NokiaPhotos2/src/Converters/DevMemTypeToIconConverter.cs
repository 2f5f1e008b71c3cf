/*
 * Maps a device memory type to an icon resource found on the main window, for one-way binding:
 * Device, Mass and Card each get their own resource, and any other value gives null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Nokia.NokiaPhotos.NPSyncLib;

namespace Nokia.NokiaPhotos.Converters
{
    public class DevMemTypeToIconConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed ENPDeviceMemoryType, or this cast fails before the
            // switch is reached.
            ENPDeviceMemoryType memType = (ENPDeviceMemoryType)value;
            switch ( memType )
	        {
		        case ENPDeviceMemoryType.Device:
               return  Application.Current.MainWindow.FindResource("DeviceMemoryIcon");                    

		        case ENPDeviceMemoryType.Mass:
            return Application.Current.MainWindow.FindResource("MassMemoryIcon");
                    
		        case ENPDeviceMemoryType.Card:
            return Application.Current.MainWindow.FindResource("CardMemoryIcon");
                    
		        default:
                return null;                
	        }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning null means a binding can only use this converter from source to target.
            return null;
        }

        #endregion
    }
}
