/*
 * Button subclass whose named style can be swapped at run time. The first instance merges the
 * shared framework resources into the application and loads the button style dictionary into a
 * static field. The NButtonStyle setter later takes a Style from that dictionary, or from the
 * application's resources. At least one instance must be constructed before the setter runs,
 * because the setter reads the dictionary the constructor fills.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;

namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>
    /// Custom Button control which provides styling supported from theme/buttons.xaml
    /// </summary>
    public class NButton : Button
    {
        /// <summary>
        /// Stays null until the first NButton is constructed, then is shared by every NButton.
        /// </summary>
        private static ResourceDictionary _sharedDictionary = null;
        /// <summary>
        /// Holds the last value the NButtonStyle setter accepted; it is not updated when the lookup
        /// throws.
        /// </summary>
        private NButtonStyles objNButtonStyle;

        /// <summary>
        /// Dependency property for Corner radius
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(string), typeof(NButton),
            new FrameworkPropertyMetadata("2"));

        /// <summary>
        /// Constructor
        /// </summary>
        static NButton()
        {

            // Makes WPF look up the default theme style under the NButton type key instead of
            // Button's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
            typeof(NButton),
            new FrameworkPropertyMetadata(typeof(NButton)));

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public NButton()
        {
            // The flag on ResourceManager is shared by every control here that checks it, so only
            // the first control built adds the merged dictionary and later ones skip it.
            if (!ResourceManager.m_bResUpdated)
            {
                Application.Current.Resources.MergedDictionaries.Add(ResourceManager.Resources);
                ResourceManager.m_bResUpdated = true;
            }
            if (_sharedDictionary == null)
            {
                Uri resourceLocater = new Uri("/Nokia.PCFramework.UI;component/themes/Buttons.xaml", System.UriKind.Relative);
                _sharedDictionary =
                    (ResourceDictionary)Application.LoadComponent(resourceLocater);


            }



        }
        /// <summary>
        /// Set/Get Dependency Property for the Button style. On assignment, gets the style from
        /// theme/Buttons.xaml and assigns it to the Button. 
        /// </summary>
        public NButtonStyles NButtonStyle
        {
            get
            {
                return objNButtonStyle;
            }
            set
            {
                try
                {
                    // Any value other than "Default" is used as a resource key through its string
                    // form, first in the button dictionary and then across the application's
                    // resources.
                    if (value.ToString() != "Default")
                    {
                        if (_sharedDictionary.Contains(value.ToString()))
                        {
                            this.Style = (Style)_sharedDictionary[value.ToString()];
                        }
                        else
                        {
                            this.Style = (Style)Application.Current.TryFindResource(value.ToString());
                        }
                    }
                    else
                    {
                        // "Default" selects the style keyed by the NButton type; if the dictionary
                        // has no such entry, Style keeps its current value.
                        if (_sharedDictionary.Contains(typeof(NButton)))
                        {
                            this.Style = (Style)_sharedDictionary[typeof(NButton)];
                        }

                    }

                    this.objNButtonStyle = value;
                }
                catch (Exception ex)
                {

                    // Failures, such as a found resource that is not a Style, reach the caller as
                    // UIFrameworkException wrapping the original.
                    throw new UIFrameworkException(ex);
                }
            }
        }

        /// <summary>
        /// Set/Get CornerRadius property
        /// </summary>
        public string CornerRadius
        {
            // The value is stored as a string and reads "2" until it is set.
            get { return (string)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
