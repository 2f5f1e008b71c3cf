using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Nokia.NokiaPhotos.Utilities
{
    /// <summary>
    /// Shows its Content, and on each change of Content runs Transition from the content shown
    /// to the new one; TransitionEnded is raised when the new content stands alone. Content set
    /// while a transition runs ends that one at once (raising TransitionEnded) before the next
    /// begins.
    /// </summary>
    public class TransitionPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(TransitionPresenter),
                new FrameworkPropertyMetadata(null, OnContentChanged));

        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register("Transition", typeof(Transition), typeof(TransitionPresenter));

        public static readonly RoutedEvent TransitionEndedEvent =
            EventManager.RegisterRoutedEvent("TransitionEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TransitionPresenter));

        private readonly Grid _root = new Grid();
        private Border _current;
        private Border _old;
        private UIElement _overlay;
        private bool _transitioning;

        public TransitionPresenter()
        {
            AddVisualChild(_root);
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public Transition Transition
        {
            get { return (Transition)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        public event RoutedEventHandler TransitionEnded
        {
            add { AddHandler(TransitionEndedEvent, value); }
            remove { RemoveHandler(TransitionEndedEvent, value); }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TransitionPresenter)d).ChangeContent(e.NewValue);
        }

        private void ChangeContent(object content)
        {
            if (_transitioning)
            {
                OnTransitionCompleted(_overlay);
            }

            // Each content sits in its own host, so a transition can hide the host and still
            // paint the content itself (a VisualBrush draws a visual whatever its parent shows).
            Border host = new Border();
            host.Child = new ContentPresenter { Content = content };
            _old = _current;
            _current = host;
            _root.Children.Add(host);

            Transition transition = Transition;
            if (transition == null)
            {
                RemoveOld();
                return;
            }
            Panel.SetZIndex(host, transition.IsNewContentTopmost ? 1 : 0);
            if (_old != null)
            {
                Panel.SetZIndex(_old, transition.IsNewContentTopmost ? 0 : 1);
            }
            _transitioning = true;
            transition.BeginTransition(this, _old == null ? null : (ContentPresenter)_old.Child, (ContentPresenter)host.Child);
        }

        /// <summary>
        /// Lays the transition's own visual over both contents, which are hidden meanwhile.
        /// </summary>
        internal void ShowOverlay(UIElement overlay)
        {
            _overlay = overlay;
            Panel.SetZIndex(overlay, 2);
            _root.Children.Add(overlay);
            _current.Visibility = Visibility.Hidden;
            if (_old != null)
            {
                _old.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Ends the running transition; a late call of one already ended (another overlay) is
        /// ignored.
        /// </summary>
        internal void OnTransitionCompleted(UIElement overlay)
        {
            if (!_transitioning || overlay != _overlay)
            {
                return;
            }
            _transitioning = false;
            if (_overlay != null)
            {
                _root.Children.Remove(_overlay);
                _overlay = null;
            }
            RemoveOld();
            _current.Visibility = Visibility.Visible;
            RaiseEvent(new RoutedEventArgs(TransitionEndedEvent, this));
        }

        private void RemoveOld()
        {
            if (_old != null)
            {
                _root.Children.Remove(_old);
                _old = null;
            }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _root;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _root.Measure(availableSize);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _root.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
