using System;
using System.Windows;
using System.Windows.Data;

using static Nokia.NokiaPhotos.NPSyncLib.UserSettingsMC;

namespace Nokia.NokiaPhotos.Dialogs
{
	/// <summary>
	/// Convert image quality setting between ENPQuality and radio selected index.
	/// </summary>
	public class NPImageQualityConverter : IValueConverter
	{
		/// <summary>
		/// IValueConverter convert
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A stored value of None is shown as Original, so some radio button is always checked
			// even when no quality was saved.
			if(value.ToString() == "None")
				return System.String.Equals(parameter as string, ENPQuality.Original.ToString());
			else
			    return System.String.Equals(value.ToString(), (string)parameter);
		}
		
		/// <summary>
		/// IValueConverter convertBack
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <returns></returns> 
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			
			// Unchecking a radio button returns null, which WPF ignores for an enum target; only
			// the button being checked writes its parameter back.
			if (!(bool)value) {
				return null;
			}

			// The ConverterParameter string, such as "Medium", is turned into its ENPQuality value.
			return Enum.Parse(typeof(ENPQuality), (string)parameter);
		}		
		
	}
}
