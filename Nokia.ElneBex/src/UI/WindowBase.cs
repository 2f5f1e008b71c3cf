/*
 * A WPF window base that calls LocalizationHandler.LoadLanguage for the thread that constructs it
 * and runs optional storyboards when the window is activated or deactivated. Both storyboards are
 * dependency properties, so styles or XAML can supply them.
 */
using System.Windows;
using System.Windows.Input;
using System;
using System.Threading;

namespace Nokia.ElneBex.UI
{
	public class WindowBase : Window
	{
		public WindowBase()
		{
            // load language
            LocalizationHandler.LoadLanguage(Thread.CurrentThread);
            
			MouseDown += new MouseButtonEventHandler(OnMouseDown);
		}

		private void OnMouseDown(object sender, MouseButtonEventArgs args)
		{			
		}

        /// <summary>
        /// Registered without metadata, so the default is null and activation runs no animation
        /// until a storyboard is assigned.
        /// </summary>
        public static readonly DependencyProperty WindowActivateAnimationProperty =
            DependencyProperty.Register("WindowActivateAnimation",
                                        typeof(System.Windows.Media.Animation.Storyboard), typeof(WindowBase));

        public System.Windows.Media.Animation.Storyboard WindowActivateAnimation
        {
            // WPF bindings and XAML may set the value through SetValue directly, so any logic
            // added to this wrapper would be skipped.
            get { return (System.Windows.Media.Animation.Storyboard)GetValue(WindowActivateAnimationProperty); }
            set { SetValue(WindowActivateAnimationProperty, value); }
        }

        public static readonly DependencyProperty WindowDeactivateAnimationProperty =
            DependencyProperty.Register("WindowDeactivateAnimation",
                                        typeof(System.Windows.Media.Animation.Storyboard), typeof(WindowBase));

        public System.Windows.Media.Animation.Storyboard WindowDeactivateAnimation
        {
            get { return (System.Windows.Media.Animation.Storyboard)GetValue(WindowDeactivateAnimationProperty); }
            set { SetValue(WindowDeactivateAnimationProperty, value); }
        }


        /// <summary>
        /// The base Window.OnActivated is called first, so the Activated event is raised for
        /// subclasses and listeners.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (WindowActivateAnimation != null)
            {
                // The window is passed as the containing object, so the storyboard's target names
                // resolve within it.
                WindowActivateAnimation.Begin(this);
            }
        }

        /// <summary>
        /// The base Window.OnDeactivated is called first as well, so the Deactivated event
        /// fires.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            if (WindowDeactivateAnimation != null)
            {
                WindowDeactivateAnimation.Begin(this);
            }
        }
    }
}
