/*
 * Extends the WPF slider so thumb drag start and end are raised as bubbling routed events that
 * parents can handle, and exposes whether a drag is under way. Each override runs the base
 * handler, updates the drag flag and then raises its event, so handlers already see IsDragging in
 * its new state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace Nokia.NokiaPhotos.Controls
{
    public class NPSlider : Slider
    {
        // slider routed events declaration as public static readonly fields
        public static readonly RoutedEvent ThumbDragCompletedEvent = EventManager.RegisterRoutedEvent("ThumbDragCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NPSlider));
        public static readonly RoutedEvent ThumbDragBeginEvent = EventManager.RegisterRoutedEvent("ThumbDragBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NPSlider));

        // Provide CLR accessors for the event
        public event RoutedEventHandler ThumbDragCompleted
        {
            add 
            { 
                this.AddHandler(NPSlider.ThumbDragCompletedEvent, value); 
            }
            remove 
            { 
                this.RemoveHandler(NPSlider.ThumbDragCompletedEvent, value); 
            }
        }
        public event RoutedEventHandler ThumbDragBegin
        {
            add
            {
                this.AddHandler(NPSlider.ThumbDragBeginEvent, value);
            }
            remove
            {
                this.RemoveHandler(NPSlider.ThumbDragBeginEvent, value);
            }
        }
        
        /// <summary>
        /// True between a thumb drag start and its completion; read through IsDragging.
        /// </summary>
        bool drag =false;
        public NPSlider()
        {
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e) 
        {
            base.OnThumbDragStarted(e); 
            drag = true;
            // Raised after the flag is set, so a ThumbDragBegin handler reading IsDragging gets
            // true.
            this.RaiseEvent(new RoutedEventArgs(ThumbDragBeginEvent, this));
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e) 
        {
            base.OnThumbDragCompleted(e);
            drag = false; 
            // Raised after the flag is cleared, so a ThumbDragCompleted handler reading IsDragging
            // gets false.
            this.RaiseEvent(new RoutedEventArgs(ThumbDragCompletedEvent, this));
            
        }

        public bool IsDragging
        {
            get
            {
                return drag;
            }
        }
    }
}
