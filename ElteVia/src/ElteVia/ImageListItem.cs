/*
 * Represents one media file in the image list, wrapping its path, display name and a
 * caller-supplied tag object. The constructor tries to decode a thumbnail: success marks the item
 * as an image, and a thrown exception marks it as other media. That result drives the paired
 * ImageVisibility and MediaVisibility values and whether MediaPath returns the path. The item also
 * carries start and end ClipData values, a Manual flag, the ListBoxItem showing it, and
 * IsSelected, the only member that raises change notifications for bindings.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace ElteVia
{
    public class ImageListItem : DependencyObject
    {
        private BitmapSource _bitmapImage = null;
        private object _object;
        private string _path = "";
        private string _name = "";
        /// <summary>
        /// Decode width in pixels used by the constructor; changing ThumbWidth later does not
        /// re-decode the existing thumbnail.
        /// </summary>
        private int _thumbWidth = 100;
        private ClipData _clipDataFrom = new ClipData(0.5, 0.5, 0.1, 0.1);
        private ClipData _clipDataTo = new ClipData(0.6, 0.6, 0.2, 0.2);
        private bool _manual = false;
        private bool _isImage = false;
        private ListBoxItem _lbi = null;

        public ImageListItem(string strPath, string name, object item)
        {
            this._path = strPath;
            this._name = name;
            this._object = item;
            _isImage = false;
            try
            {
                // Decodes at 100 pixels wide, the field's initial value; failures such as an
                // unreadable or non-image file are caught below.
                _bitmapImage = CGeneralUtils.LoadFileIntoBitmap(this._path, _thumbWidth, _thumbWidth);
                if (_bitmapImage != null)
                    _isImage = true;
            }
            catch(Exception)
            {
                _isImage = false;
            }
        }

        public ImageListItem Clone()
        {
            // The copy's thumbnail is decoded again from the path by its constructor before the
            // other settings are copied over; the ClipData values go through their own Clone.
            ImageListItem ili = new ImageListItem(this._path, this._name, this._object);
            ili.ThumbWidth = ThumbWidth;
            ili.ClipDataFrom = ClipDataFrom.Clone();
            ili.ClipDataTo = ClipDataTo.Clone();
            ili.Manual = Manual;

            return ili;
        }

        public bool IsImage
        {
            get { return _isImage; }
        }

        public Visibility ImageVisibility
        {
            get
            {
                Visibility imageVisibility = Visibility.Hidden;
                if (_isImage == true)
                    imageVisibility = Visibility.Visible;

                return imageVisibility;
            }
        }

        public Visibility MediaVisibility
        {
            get
            {
                Visibility mediaVisibility = Visibility.Hidden;
                if (_isImage == false)
                    mediaVisibility = Visibility.Visible;
                return mediaVisibility;
            }
        }

        /// <summary>
        /// Empty for images, so only non-image items expose their path here.
        /// </summary>
        public string MediaPath
        {
            get
            {
                if (_isImage == true)
                    return "";
                return _path;
            }
        }

        public BitmapSource Image
        {
            get { return _bitmapImage; }
        }
        public string Name
        {
            get { return _name; }
        }
        public string Path
        {
            get { return _path; }
        }
        public object Tag
        {
            get { return _object; }
        }

        public int ThumbWidth
        {
            get { return _thumbWidth; }
            set { _thumbWidth = value; }
        }

        public ClipData ClipDataFrom
        {
            get { return _clipDataFrom; }
            set { _clipDataFrom = value; }
        }

        public ClipData ClipDataTo
        {
            get { return _clipDataTo; }
            set { _clipDataTo = value; }
        }

        public bool Manual
        {
            get
            {
                return this._manual;
            }
            set
            {
                this._manual = value;
            }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        /// <summary>
        /// Registered with no metadata, so it defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ImageListItem));

        public ListBoxItem ListBoxItem
        {
            get { return _lbi; }
            set { _lbi = value; }
        }
    }
}
