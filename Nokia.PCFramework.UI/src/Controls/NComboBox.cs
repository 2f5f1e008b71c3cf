using System;
using System.Windows;
using System.Windows.Controls;

namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>Represents the common NComboBox Control defined in QuickTime theme.</summary>    
    public class NComboBox : ComboBox
    {
        private static ResourceDictionary _sharedDictionary;
        private NComboBoxStyles objNComboBoxStyle;

        static NComboBox()
        {
            // Makes the theme style keyed by the NComboBox type apply instead of the ComboBox one.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NComboBox), new FrameworkPropertyMetadata(typeof(NComboBox)));
        }

        /// <summary> The constructor for NComboBox class. </summary>
        public NComboBox()
            : base()
        {
            if (!ResourceManager.m_bResUpdated)
            {
                Application.Current.Resources.MergedDictionaries.Add(ResourceManager.Resources);
                ResourceManager.m_bResUpdated = true;
            }
            // Loaded once per process, on first construction, and kept in a static field for all
            // instances.
            if (_sharedDictionary == null)
            {
                // Create the shared dictionary.
                Uri uri = new Uri("/Nokia.PCFramework.UI;component/themes/ComboBoxes.xaml", UriKind.Relative);
                _sharedDictionary = (ResourceDictionary)Application.LoadComponent(uri);
            }
        }

        /// <summary> This property is used to assign NComboBox with a specific Style. </summary>
        public NComboBoxStyles NComboBoxStyle
        {
            get
            {
                return objNComboBoxStyle;
            }
            set
            {
                // The property value is stored only after the style was applied, so a failed
                // lookup or cast keeps the previous value.
                try
                {
                    // A named style is looked up first in the shared dictionary, then in
                    // application resources, where a missing key yields a null Style. "Default"
                    // takes the type-keyed shared style, or keeps the current Style if there is
                    // none.
                    if (value.ToString() != "Default")
                    {
                        // First, if shared dictionary has style which matches ComboboxStyles Enum value, use that style for Combobox
                        if (_sharedDictionary.Contains(value.ToString()))
                            this.Style = (Style)_sharedDictionary[value.ToString()];
                        // If style with ComboboxStyles Enum value is not found in shared dictionary, try to get it from current resource dictionary.
                        // This helps apps created out of NWI to customize the NComboBox style defined in Quiktime theme
                        else
                            this.Style = (Style)Application.Current.TryFindResource(value.ToString());
                    }
                    // If custom style is not found either in the shared dictionary (or) current resource dictionary, use Default NComboBox style.
                    else if (_sharedDictionary.Contains(typeof(NComboBox)))
                        this.Style = (Style)_sharedDictionary[typeof(NComboBox)];

                    // This is used during Initialization when NComboBoxStyle property is set in XAML
                    objNComboBoxStyle = value;
                }
                catch (Exception e)
                {
                    // Any failure, such as a resource under that key that is not a Style, is
                    // wrapped.
                    throw new UIFrameworkException(e);
                }
            }
        }
    }
}
