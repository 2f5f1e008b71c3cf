using System;
using System.Text;
using System.Globalization;

namespace Nokia.ElneBex
{
	public class StringUtils
	{
		private StringUtils()
		{
			// no implementation
		}

        /// <summary>
        /// Convert bytes in the form of an array to a string composed of lowercase hexadecimal 
        /// digits in the same order as the values in the array.
        /// </summary>
        /// <param name="bytes">value to be converted.</param>
        /// <returns>String composed of lowercase hexadecimal digits.</returns>
		public static string ToHexString(byte[] bytes)
		{            
            // A null array yields an empty string rather than an exception.
            if (bytes == null)
                return "";
			
            // Two hex digits per byte, so the capacity is exact; for example {0x0A, 0xFF} gives
            // "0aff".
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            
            foreach (byte t in bytes)
                sb.Append(t.ToString("x2", CultureInfo.InvariantCulture));
			
            return sb.ToString();
		}

        /// <summary>
        /// Converts TimeSpan object to string of format: "HH:MM:SS"
        /// </summary>
        /// <param name="ts"></param>
        /// <returns></returns>
        public static string TimeSpanToHHMMSS(TimeSpan ts)
        {
            // Only the Hours component is shown, so days are dropped; 1 day 2 hours formats as
            // "02:...".
            return string.Format(CultureInfo.CurrentCulture, "{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
        }

        /// <summary>
        /// Converts TimeSpan object to "HH:MM:SS" if bMustShowHours is true or ts.Hours
        /// is not 0, otherwise to "MM:SS"
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="bMustShowHours">Indicates if hours should be always shown</param>
        /// <returns></returns>
        public static string TimeSpanToHHMMSS(TimeSpan ts, bool bMustShowHours)
        {
            // A span of 1 day and 0 hours still formats as MM:SS, because Hours ignores days.
            if (bMustShowHours || ts.Hours > 0)
                return TimeSpanToHHMMSS(ts);
            else
                return string.Format(CultureInfo.CurrentCulture, "{0:00}:{1:00}", ts.Minutes, ts.Seconds);
        }

        /// <summary>
        /// Parses representation of a number in the form of US English ("en-US") to double. 
        /// Thread-safe.
        /// </summary>
        /// <param name="value">String like "12.34"</param>
        /// <returns></returns>
        public static double ParseDoubleEnUS(string value)
        {
            // A fresh format object per call keeps the "." separator independent of the current
            // culture and shares no state between threads.
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            // A null, empty or badly formatted value makes Double.Parse throw.
            return Double.Parse(value, nfi);
        }
        	
	}
}
