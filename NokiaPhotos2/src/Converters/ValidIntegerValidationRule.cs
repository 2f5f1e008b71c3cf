/*
 * Accepts a string as valid when it parses as an Int32 between Min and Max inclusive. An empty
 * string counts as 0, and a null value, a non-string value or a parse failure gives an invalid
 * result.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace Nokia.NokiaPhotos.Converters
{
    public class ValidIntegerValidationRule : ValidationRule
    {
        private int _min;
        private int _max;

        public int Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public int Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public override ValidationResult Validate(Object value,
            CultureInfo cultureInfo)
        {
            // With Min 1 and Max 10, an empty string leaves i at 0, so it fails the range check.
            int i=0;
            try
            {
                if (((String)value).Length > 0)
                {
                    i = Int32.Parse((String)value);
                }
            }
            catch (Exception)
            {
                return new ValidationResult(false, null);
            }
            
            if ((i < Min) || (i > Max))
            {
                return new ValidationResult(false, null);
            }
            return new ValidationResult(true, null);
        }
    }
}
