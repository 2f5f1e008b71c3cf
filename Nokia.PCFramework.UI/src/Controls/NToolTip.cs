/*
 * A ToolTip subclass with its own default style key so the theme can style it. Its constructor
 * merges the shared ResourceManager resources into the application if no control has done so yet.
 */
using System.Windows;
using System.Windows.Controls;

namespace Nokia.PCFramework.UI.Controls
{
#pragma warning disable 1591

    public class NToolTip : ToolTip
    {
        static NToolTip()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NToolTip), new FrameworkPropertyMetadata(typeof(NToolTip)));
        }

        public NToolTip()
            : base()
        {
            // The static flag is shared with other controls such as NComboBox, so the dictionary
            // is added at most once per application.
            if (!ResourceManager.m_bResUpdated)
            {
                Application.Current.Resources.MergedDictionaries.Add(ResourceManager.Resources);
                ResourceManager.m_bResUpdated = true;
            }
        }
    }

#pragma warning restore 1591
}
