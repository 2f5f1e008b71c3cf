/*
 * Binds radio buttons to a single value. A button is checked when the value's text equals the
 * button's string parameter, and ConvertBack returns that parameter for a checked button.
 * FirstUseSelections holds the first-use choices: three flags that default to true and two enum
 * values that start at their zero value.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Nokia.NokiaPhotos.Dialogs
{
    public class RadioButtonConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Compares ToString() of the value with the parameter, case-sensitively. An enum value
            // therefore matches a parameter holding its member name. A null value throws
            // NullReferenceException.
            return string.Equals(value.ToString(), (string)parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An unchecked button yields null rather than a value, and only a checked button
            // passes its parameter back to the source.
            if (!(bool)value)
                return null;

            return parameter;
        }

        #endregion
    }

    public class FirstUseSelections
    {
        bool _importOld = true;

        public bool ImportOld
        {
            get { return _importOld; }
            set { _importOld = value; }
        }

        ENPLookForImages _lookfor;

        public ENPLookForImages LookForImagesAndVideos
        {
            get { return _lookfor; }
            set { _lookfor = value; }
        }

        ENPWhereToKeep _where;

        public ENPWhereToKeep WhereToKeepImagesAndVideos
        {
            get { return _where; }
            set { _where = value; }
        }

        bool _useMyPictures = true;

        public bool UseMyPictures
        {
            get { return _useMyPictures; }
            set { _useMyPictures = value; }
        }

        bool _useMyVideos = true;

        public bool UseMyVideos
        {
            get { return _useMyVideos; }
            set { _useMyVideos = value; }
        }

       

    }
}
