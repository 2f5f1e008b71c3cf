/*
 * CheckBox subclass that works the same way as the custom button, but with its own static
 * dictionary loaded from CheckBoxes.xaml. Constructing any instance merges the shared resources
 * once and fills the dictionary. The NCheckBoxStyle setter then resolves a Style from that
 * dictionary or from the application, and the setter depends on that constructor having run.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;

namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>
    /// Represents Custom Checkbox control which provides custom styles for Check box.
    /// </summary>
    public class NCheckBox : CheckBox
    {
        /// <summary>
        /// This dictionary is separate from the button's, so each control class loads only its own
        /// theme file, and only once.
        /// </summary>
        private static ResourceDictionary _sharedDictionary = null;

        private NCheckBoxStyles objNCheckBoxStyle;
        /// <summary>
        /// Static constructor
        /// </summary>
        static NCheckBox()
        {
            // Points WPF's theme lookup at the NCheckBox type key.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
            typeof(NCheckBox),
            new FrameworkPropertyMetadata(typeof(NCheckBox)));

            
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public NCheckBox()
        {
            // This skips the merge when another control has already set the shared flag.
            if (!ResourceManager.m_bResUpdated)
            {
                Application.Current.Resources.MergedDictionaries.Add(ResourceManager.Resources);
                ResourceManager.m_bResUpdated = true;
            }
            if (_sharedDictionary == null)
            {
                Uri resourceLocater = new Uri("/Nokia.PCFramework.UI;component/themes/CheckBoxes.xaml", System.UriKind.Relative);
                _sharedDictionary =
                    (ResourceDictionary)Application.LoadComponent(resourceLocater);
            }
        }

        /// <summary>
        /// Set/Get Dependency Property for the Checkbox style. On assignment, gets the style from
        /// theme/checkboxes.xaml and assigns it to the checkbox. 
        /// </summary>
        public NCheckBoxStyles NCheckBoxStyle
        {
            get
            {
                return objNCheckBoxStyle;
            }
            set
            {
                try
                {
                    // A named value is looked up as a string key, first locally and then through
                    // TryFindResource, which yields null, and so no Style, when nothing matches.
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
                        // With "Default", the type-keyed check box style applies only if the
                        // dictionary contains it.
                        if (_sharedDictionary.Contains(typeof(NCheckBox)))
                        {
                            this.Style = (Style)_sharedDictionary[typeof(NCheckBox)];
                        }

                    }

                    this.objNCheckBoxStyle = value;
                }
                catch (Exception ex)
                {

                    // The field below the lookup is assigned only when no exception occurs, so the
                    // getter keeps the previous value after a failure.
                    throw new UIFrameworkException(ex);
                }
            }
        }
    }
}
