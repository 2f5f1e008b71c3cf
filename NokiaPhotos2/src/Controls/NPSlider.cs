/*
 * Extends the WPF Slider with bubbling routed events raised when the user starts and finishes
 * dragging the thumb, and reports whether a drag is in progress. The flag is set before
 * ThumbDragBegin is raised and cleared before ThumbDragCompleted, so handlers of either event
 * already see the new IsDragging value.
 */
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;

namespace Nokia.NokiaPhotos.Controls
{
    public class NPSlider : Slider
    {
        public static readonly RoutedEvent ThumbDragCompletedEvent =
            EventManager.RegisterRoutedEvent(
            "ThumbDragCompleted", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(NPSlider));

        public static readonly RoutedEvent ThumbDragBeginEvent =
            EventManager.RegisterRoutedEvent(
            "ThumbDragBegin", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(NPSlider));

        private bool drag;

        public NPSlider()
        {
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            // Base handling runs first, so the slider's own drag handling is done before listeners
            // are notified.
            base.OnThumbDragStarted(e);
            drag = true;

            RaiseEvent(new RoutedEventArgs(NPSlider.ThumbDragBeginEvent, this));
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            drag = false;
            RaiseEvent(new RoutedEventArgs(NPSlider.ThumbDragCompletedEvent, this));
        }

        public bool IsDragging
        {
            get
            {
                return drag;
            }
        }

        /// <summary>
        /// CLR event wrapper over the routed event, so handlers can be attached in XAML or code,
        /// and parent elements can also handle it as it bubbles.
        /// </summary>
        public event RoutedEventHandler ThumbDragCompleted
        {
            add { AddHandler(ThumbDragCompletedEvent, value); }
            remove { RemoveHandler(ThumbDragCompletedEvent, value); }
        }

        public event RoutedEventHandler ThumbDragBegin
        {
            add { AddHandler(ThumbDragBeginEvent, value); }
            remove { RemoveHandler(ThumbDragBeginEvent, value); }
        }
    }
}
