/*
 * A TabItem subclass that adds two bool dependency properties, IsFirst and IsLast, both false
 * unless set; nothing in this class reads them, so any effect comes from styles, triggers or
 * bindings that use them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Nokia.NokiaPhotos.Controls
{
    public class NPMainTabItem : TabItem
    {
        #region Constructor
        static NPMainTabItem() 
        { 
        }
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Default FrameworkPropertyMetadata gives the bool default, false, with no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty IsFirstProperty = DependencyProperty.Register("IsFirst", typeof(bool), typeof(NPMainTabItem), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty IsLastProperty = DependencyProperty.Register("IsLast", typeof(bool), typeof(NPMainTabItem), new FrameworkPropertyMetadata());

        #endregion

        #region Properties
        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue, so bindings and triggers that bypass
        /// it see the same value.
        /// </summary>
        public bool IsFirst
        {
            get
            {
                return (bool)GetValue(IsFirstProperty);
            }
            set
            {
                SetValue(IsFirstProperty, value);
            }


        }

   
        public bool IsLast
        {
            get
            {
                return (bool)GetValue(IsLastProperty);
            }
            set
            {
                SetValue(IsLastProperty, value);
            }
        }
        #endregion
    }
}
