using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;

namespace Nokia.PCFramework.UI.Windows
{
    /// <summary>
    /// Base class for Nokia UI Dialogs
    /// </summary>
    public class NDialog : Window
    {
        /// <summary>
        /// Dependancy property storyboard animations
        /// </summary>
        public static readonly DependencyProperty AnimationStoryBoardProperty = DependencyProperty.Register("AnimationStoryBoard", typeof(System.Windows.Media.Animation.Storyboard), typeof(NDialog), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Dependancy property for dialog icon
        /// </summary>
        public static readonly DependencyProperty DialogIconProperty = DependencyProperty.Register("DialogIcon", typeof(ImageSource), typeof(NDialog), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Dependancy property for the close button visibility
        /// </summary>
        public static readonly DependencyProperty CloseButtonVisibilityProperty = DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(NDialog), new FrameworkPropertyMetadata(Visibility.Visible));




        /// <summary>
        /// Points the default style key at NDialog so the theme template applies to subclasses too.
        /// </summary>
        static NDialog()
        {

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
              typeof(NDialog),
             new FrameworkPropertyMetadata(typeof(NDialog)));


        }
        /// <summary>
        /// Constructor
        /// </summary>
        public NDialog()
        {
            // Each dialog merges the shared resources only when the static flag is still unset, so
            // only the first control built adds them.
            if (!ResourceManager.m_bResUpdated)
            {
                Application.Current.Resources.MergedDictionaries.Add(ResourceManager.Resources);
                ResourceManager.m_bResUpdated = true;
            }

            // Animation starts on Loaded rather than in the constructor, so a storyboard set from
            // XAML is already assigned when it runs.
            this.Loaded += new RoutedEventHandler(NDialog_Loaded);



            // set the icon
            this.DialogIcon = ResourceManager.ApplicationIcon;
            // add handler for the close button


            this.CommandBindings.Add(new CommandBinding(UI.Helper.Commands.WindowCaptionCloseCommand, CaptionCloseExecuted));

        }

        void CaptionCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Loaded event of the dialog. Added to load the storyboard animations
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void NDialog_Loaded(Object sender, RoutedEventArgs e)
        {
            // With no storyboard the window fades from opacity 0 to 1 over 0.3 seconds.
            if (AnimationStoryBoard == null)
            {
                System.Windows.Media.Animation.DoubleAnimation doubleAnimation = new System.Windows.Media.Animation.DoubleAnimation();
                doubleAnimation.From = 0.0;
                doubleAnimation.To = 1.0;

                doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.3));

                this.BeginAnimation(Window.OpacityProperty, doubleAnimation);
            }
            else
            {
                // Errors from a custom storyboard are swallowed, so the dialog still shows,
                // possibly without its animation.
                try
                {
                    this.BeginStoryboard(AnimationStoryBoard);
                }
                catch
                {

                }
            }

        }

        /// <summary>
        /// Overrides on mouse down left button to add ability to close, move the dialog
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;

            if (element != null)
            {
                // The close targets set the shared NMessageBox.result to CANCEL after Close, so
                // handlers running during Close still see the earlier value.
                if (element.Name == "closeButton")
                {
                    this.Close();
                    NMessageBox.result = NMessageBoxResult.CANCEL;

                }
                else if (element.Name == "ExitButtonGrid")
                {
                    this.Close();
                    NMessageBox.result = NMessageBoxResult.CANCEL;

                }
                else if (element.Name == "top" || element.Name == "caption")
                {
                    // DragMove is valid only while the left button is down, which is why it runs
                    // inside this handler; the early return skips the second base call at the end.
                    base.OnMouseLeftButtonDown(e);
                    this.DragMove();
                    return;
                }
                else if (element.Name == "captionPanel")
                {
                    this.Close();
                    NMessageBox.result = NMessageBoxResult.CANCEL;
                }
                else if (element.Parent is DockPanel)
                {
                    // A direct child of a DockPanel named captionPanel drags the window, while a
                    // click on the panel itself closes it.
                    DockPanel dp = element.Parent as DockPanel;
                    if (dp.Name == "captionPanel")
                    {
                        base.OnMouseLeftButtonDown(e);
                        this.DragMove();
                        return;
                    }
                }
                else
                {
                    // The else branch and the final line both call the base handler, so an
                    // ordinary click raises it twice.
                    base.OnMouseLeftButtonDown(e);
                }
            }


            base.OnMouseLeftButtonDown(e);
        }



        /// <summary>
        /// Overrides key down event to close windows on escape key.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape closes every dialog except the application main window, so it cannot shut the
            // application down.
            if ((e.Key == Key.Escape) && (this != Application.Current.MainWindow))
            {
                this.Close();
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Set/Get CloseButton Visibility
        /// </summary>
        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
            set { SetValue(CloseButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Set/Get properties from xaml which enables the set of Begin/Ending animations
        /// </summary>
        public System.Windows.Media.Animation.Storyboard AnimationStoryBoard
        {
            get { return (System.Windows.Media.Animation.Storyboard)GetValue(AnimationStoryBoardProperty); }
            set { SetValue(AnimationStoryBoardProperty, value); }
        }

        /// <summary>
        /// Set/Get Dialog icon properties from xaml
        /// </summary>
        public ImageSource DialogIcon
        {
            get { return (ImageSource)GetValue(DialogIconProperty); }
            set { SetValue(DialogIconProperty, value); }
        }
    }
}
