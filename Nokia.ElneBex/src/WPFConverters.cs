/*
 * One-way WPF binding converters that turn numbers and format strings into display text.
 * ConvTimeLeftLabel picks a time-remaining resource by how large a second count is, and
 * FormattedMultiTextConverter builds text from a format and its arguments. SizeConverter scales a
 * byte count to bytes, KB, MB or GB and fills a localized string, and SizeConverterRoundDown
 * overrides its ProcessVal hook to floor the scaled number.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Nokia.ElneBex
{
    /// <summary>
    /// The converter to convert time remaining 
    /// from a number of seconds to a string to be displayed on screen.
    /// </summary>
    public class ConvTimeLeftLabel : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing needs a boxed int, so a long or a string raises InvalidCastException.
            // Negative counts fall into the first branch.
            var nSecs = (int) value;
            if (nSecs < 60)
            {
                int nSec = nSecs;
                return string.Format(CultureInfo.CurrentCulture, (string) Application.Current.FindResource("ids-seconds"),
                    nSec);
            }
            // From 60 to 119 seconds, the resource gets nSecs % 60; for example, 75 gives 15.
            if (nSecs < 2*60)
            {
                int nMins = nSecs%60;
                return string.Format(CultureInfo.CurrentCulture, (string) Application.Current.FindResource("ids-minute"),
                    nMins);
            }
            // Under an hour, both parts are passed; for example, 754 gives 12 and 34.
            if (nSecs < 60*60)
            {
                int nMins = nSecs / 60;
                int nSec = nSecs % 60;
                return string.Format(CultureInfo.CurrentCulture, (string) Application.Current.FindResource("ids-minutes"),
                    nMins, nSec);
            }
            // From one hour to under two, only the minutes past the hour are passed: 4500 % 3600
            // is 900, which divided by 60 gives 15.
            if (nSecs < 2*60*60)
            {
                int nMinsPastHour = nSecs % (60*60)/60;
                return string.Format(CultureInfo.CurrentCulture, (string) Application.Current.FindResource("ids-hour"),
                    nMinsPastHour);
            }
            // From two hours up, 9000 gives 2 and 30; leftover seconds are dropped.
            int nHours = nSecs / (60*60);
            int nMins1 = nSecs % (60*60)/60;
            return string.Format(CultureInfo.CurrentCulture, (string) Application.Current.FindResource("ids-hours"),
                nHours, nMins1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    //------------------------------------------------------

    public class FormattedMultiTextConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string strFormat;
            string strText = "";
            object[] FormatArgs;
            // With no ConverterParameter, the first bound value is the format and the rest are its
            // arguments. Otherwise the parameter is the format and every value is an argument.
            if (parameter == null && values.Length > 1)
            {
                FormatArgs = new object[values.Length - 1];

                for (int i = 0; i < FormatArgs.Length; i++)
                {
                    FormatArgs[i] = values[i + 1];
                }

                if (string.IsNullOrEmpty(values[0].ToString()))
                {
                    return "";
                }

                strFormat = (string) values[0];
            }
            else
            {
                strFormat = (string) parameter;
                FormatArgs = values;
            }

            // A format without {0} gets the first argument appended after a space, so "Size:" with
            // 5 gives "Size: 5", and any further arguments are dropped.
            if (!strFormat.Contains("{0}"))
                strText = string.Format(CultureInfo.CurrentCulture, "{0} {1}", strFormat,
                    FormatArgs.Length > 0 ? FormatArgs[0] : "");
            else
                strText = string.Format(CultureInfo.CurrentCulture, strFormat, FormatArgs);

            return strText;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }

    //------------------------------------------------------

    public class SizeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion uses invariant culture, so a string source must use a period as its
            // decimal separator.
            var val = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // Zero takes its own path because a #.# format prints nothing for zero. The literal
            // {0:#.#} in the byte resource is replaced with 0, and ProcessVal is not applied.
            if (val == 0)
            {
                string res = LocalizedString.GetString("ids-byte-string");
                return res.Replace("{0:#.#}", "0");
            }

            if (val < 1024)
            {
                return string.Format(CultureInfo.CurrentCulture, LocalizedString.GetString("ids-byte-string"),
                    ProcessVal(val, parameter));
            }
            // Each unit is a power of 1024. For example, 1536 gives 1.5 for the kilobyte string,
            // and 5242880 gives 5 for the megabyte string.
            if (val < 1024 * 1024)
            {
                double dKB = val/1024;
                return string.Format(CultureInfo.CurrentCulture, LocalizedString.GetString("ids-kilobyte-string"),
                    ProcessVal(dKB, parameter));
            }
            if (val < 1024 * 1024 * 1024)
            {
                double dMB = val/(1024*1024);
                return string.Format(CultureInfo.CurrentCulture, LocalizedString.GetString("ids-megabyte-string"),
                    ProcessVal(dMB, parameter));
            }
            double dGB = val/(1024*1024*1024);
            return string.Format(CultureInfo.CurrentCulture, LocalizedString.GetString("ids-gigabyte-string"),
                ProcessVal(dGB, parameter));
        }

        /// <summary>
        /// Hook that adjusts the scaled number before formatting; parameter is the binding's
        /// ConverterParameter.
        /// </summary>
        protected virtual double ProcessVal(double val, object parameter)
        {
            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    public class SizeConverterRoundDown : SizeConverter
    {
        /// <summary>
        /// Precision may be a string, parsed with invariant culture, or a double. Any other type
        /// leaves prec at 0, which falls through to a whole-number floor.
        /// </summary>
        protected override double ProcessVal(double val, object precision)
        {
            if (precision != null)
            {
                double prec = 0;

                var strPrec = precision as string;
                if (strPrec != null)
                {
                    prec = double.Parse(strPrec, System.Globalization.NumberFormatInfo.InvariantInfo);
                }

                // Another option is to pass a double parameter.
                if (precision is double)
                {
                    prec = (double) precision;
                }

                // If parameter is given, use that as precision.
                // E.g. param = 1 gives no decimals, param = 0.1 gives one decimal, etc.
                if (prec != 0)
                {
                    // Rounds down to a multiple of prec: 1.57 with prec 0.5 gives 0.5 *
                    // floor(3.14) = 1.5.
                    return prec*Math.Floor(val/prec);
                }
            }

            // The default precision is last full digit.
            return Math.Floor(val);
        }
    }
}
