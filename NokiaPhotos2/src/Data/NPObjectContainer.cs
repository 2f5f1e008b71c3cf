/*
 * Wraps one NPObject for the slideshow together with per-view state. WPF dependency properties
 * (IsSelected, IsPlaying, Flip) notify through the property system, while the remaining members
 * use plain fields and PropertyChanged events raised by hand. Most getters read through to the
 * wrapped NPObject or its item properties. IsVideo is fixed at construction, while GeoVisibility
 * and IsRemoteDataStoreObject are recomputed on every read and raise no change events.
 */
using System;
using System.Linq;
using System.Windows;
using Nokia.MPlatform.MRemoteDataStore;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.Data
{
    // Class for holding NPObject item loaded in slideshow.
    // This class contains the actual data for binding the slideshow presenter.

    // It also contains "transient/state" variables that cannot be bound to NPObject
    //  because NPObject is also used by grid presenter, thus the transient variables
    //  will effect the grid view presentation for object.

    public class NPObjectContainer : DependencyObject, System.ComponentModel.INotifyPropertyChanged
    {
        private NPObject _object;
        private NPSourceItem _parent;
        bool _isEmpty = false;
        bool _isVideo = false;

        public NPObjectContainer(NPObject obj, NPSourceItem parent)
        {
            _object = obj;
            _parent = parent;
            // is video check
            if (obj.Item.Properties.KeyExists("ItemType", "http://sw.nokia.com/MdE"))
            {
                string s = (string)(obj.Item.Properties["ItemType", "http://sw.nokia.com/MdE"]);
                if (s.Length > 0 && s.Contains("video"))
                {
                    _isVideo = true;
                }
            } 
        }

        public NPObject Object
        {
            get { return _object; }
        }

        public string ContentTags
        {
            get { return _object.ContentTags; }
        }

        public string LocationTags
        {
            get { return _object.LocationTags; }
        }

        public NPSourceItem Parent
        {
            get { return _parent; }
            // Parent is an ordinary property, so it raises PropertyChanged itself;
            // IsRemoteDataStoreObject depends on it but gets no event of its own.
            set
            {
                _parent = value;
                OnPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// Plain field with no change notification; bound views see a new value only when they read
        /// it again.
        /// </summary>
        public bool IsEmpty
        {
            get { return _isEmpty; }
            set { _isEmpty = value; }
        }

        public bool Flip
        {
            get { return (bool)GetValue(FlipProperty); }
            // Setting Flip to true also raises change events for ContentTags and LocationTags, so
            // bound views read them again from the NPObject; setting it to false raises nothing
            // extra.
            set 
            { 
                SetValue(FlipProperty, value);
                if (value)
                {
                    // notify to refresh tags and location
                    OnPropertyChanged("ContentTags");
                    OnPropertyChanged("LocationTags");
                }
            }
        }

        /// <summary>
        /// Plain flag like IsEmpty, kept apart from the Flip dependency property and raising no
        /// events.
        /// </summary>
        private bool _flipping = false;

        public bool IsFlipping
        {
            get { return _flipping; }
            set { _flipping = value; }
        }

        /// <summary>
        /// Registered without metadata, so the default is false and IsSelected reads false before
        /// anything sets it.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(NPObjectContainer));

        public static readonly DependencyProperty IsPlayingProperty =
            DependencyProperty.Register("IsPlaying", typeof(bool), typeof(NPObjectContainer));

        public static readonly DependencyProperty FlipProperty =
            DependencyProperty.Register("Flip", typeof(bool), typeof(NPObjectContainer));

        public bool IsSelected
        {
            get
            {
                bool isSelected = (bool)GetValue(IsSelectedProperty);
                return isSelected;
            }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsPlaying
        {
            get { return (bool)GetValue(IsPlayingProperty); }
            set { SetValue(IsPlayingProperty, value); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Raises a change for Object even though the reference is unchanged, which makes bindings
        /// on Object evaluate again after the wrapped item changes.
        /// </summary>
        public void UpdateObject()
        {
            OnPropertyChanged("Object");
        }

        public bool IsRemoteDataStoreObject
        {
            // Recomputed from the parent's data store type on each read, so it needs a non-null
            // Parent.
            get { return _parent.DataStore is MRemoteDataStoreClass; }
        }

        private object _transpres = null;
        public object TransitionPresenter
        {
            get { return _transpres; }
            set { _transpres = value; }
        }

        public bool IsVideo
        {
            get { return _isVideo; }
        }

        private FrameworkElement _depObj;
        public FrameworkElement UIElement
        {
            get { return _depObj; }
            set { _depObj = value; }
        }

        public Visibility GeoVisibility
        {
            // Visible only when both the WGS84 lat and long properties are non-null; if either is
            // missing the result is Collapsed.
            get
            {
                object l = _object.Item.Properties["long", "http://www.w3.org/2003/01/geo/wgs84_pos#"];
                object lat = _object.Item.Properties["lat", "http://www.w3.org/2003/01/geo/wgs84_pos#"];
                if (lat != null && l != null)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
    }
}
