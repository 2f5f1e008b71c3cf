/*
 * Implements mouse-driven drag and drop through two attached properties: an element marked as a
 * drag source gets mouse handlers, and an element marked as a drop target gets drag handlers and
 * AllowDrop. A left-button press records the pressed element and start point, and a move past the
 * system drag threshold runs DragStarted, which packages data through the source and runs the
 * blocking DragDrop.DoDragDrop call. During that call a borderless topmost ghost window follows
 * the cursor, and targets may show a preview adorner. All drag state lives in static fields, so
 * only one drag can be in progress at a time.
 */
namespace Nokia.NokiaPhotos.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Documents;
    using System.Configuration;
    using System.Windows.Controls.Primitives;
    using Nokia.NokiaPhotos.Controls;

    /// <summary>
    /// This class manages drag drop
    /// </summary>
    public static class NPDnDManager
    {
        #region Fields

        // These fields store the values of the attached properties.
        public static readonly DependencyProperty DragSourceProperty;
        public static readonly DependencyProperty DropTargetProperty;

        /// <summary>
        /// The element that raised the press (e.Source), which can be a child of the element
        /// holding DragSource; cleared in DragStarted's finally block once the drag ends.
        /// </summary>
        static UIElement draggedUIElem;

        // Unique object that needs to be dragged around.

        static bool mouseDown = false;    // Declared mouseDown as a class member so that 
        // all the methods can access it.

        static Point startPoint;

        // Starting point of the drag operation in the container element
        // of draggedObject.

        static Point offset;              // Point representing the offset from the center 
        // of the selectedObject from where the dragging 
        // is started, so that it is dragged from the 
        // same location.

        static DropPreviewAdorner overlay;

        /// <summary>
        /// Ghost window that follows the cursor; built in CreateDragDropWindow and set back to null
        /// in every path that closes it, so a non-null value means a ghost is on screen or is
        /// animating away.
        /// </summary>
        static Window dragdropWindow = null;

        /// <summary>
        /// Size of the dragged visual, first taken at mouse press and then overwritten by
        /// CreateDragDropWindow from the matched ancestor item; it sizes the ghost and the cursor
        /// placement.
        /// </summary>
        static double dragSourceWidth;

        static double dragSourceHeight;

        /// <summary>
        /// Screen point the ghost flies back to when the drop does not end as a Copy.
        /// </summary>
        static Point ItemTopLeftPoint;

        /// <summary>
        /// When false, GiveFeedback hides the system cursor, because the ghost itself is positioned
        /// to stand in for it.
        /// </summary>
        static bool cursorVisible = true;

        /// <summary>
        /// Added to the cursor's screen position to place the ghost's top-left corner; (5,5) puts
        /// it just below and to the right of the pointer.
        /// </summary>
        static Point cursorOffset;

        /// <summary>
        /// Tracks whether the copy icon is showing so GiveFeedback calls HideDragCopyIcon once per
        /// change, not on every feedback event.
        /// </summary>
        static bool iconShown = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Registers both attached properties with change callbacks; the callbacks are what wire
        /// and unwire the event handlers, so setting or clearing the property is the only step
        /// callers need.
        /// </summary>
        static NPDnDManager()
        {
            FrameworkPropertyMetadata metaDataDragSource = new
                FrameworkPropertyMetadata();
            metaDataDragSource.PropertyChangedCallback = new
                PropertyChangedCallback(OnDragSourceChanged);

            // Register the attached property
            DragSourceProperty = DependencyProperty.RegisterAttached(
                "DragSource",
                typeof(INPDragSource),
                typeof(NPDnDManager),
                metaDataDragSource);

            // Add metadata to the attached property
            FrameworkPropertyMetadata metaDataDropTarget = new
                FrameworkPropertyMetadata();
            metaDataDropTarget.PropertyChangedCallback = new
                PropertyChangedCallback(OnDropTargetChanged);

            // Register the attached property
            DropTargetProperty =
                DependencyProperty.RegisterAttached("DropTarget",
                typeof(INPDropTarget),
                typeof(NPDnDManager),
                metaDataDropTarget);
        }

        #endregion

        #region "DependencyProperties

        /// <summary>
        /// Sets DragSource property on the specified System.Windows.DependencyObject to the specified INPDragSource object.
        /// </summary>
        /// <param name="depObj">The System.Windows.DependencyObject on which to set the DragSource property.</param>
        /// <param name="source">The INPDragSource object to be assigned to the DragSource property.</param>
        public static void SetDragSource(DependencyObject depObj, INPDragSource source)
        {
            // Goes through SetValue so OnDragSourceChanged runs and hooks the mouse handlers.
            depObj.SetValue(DragSourceProperty, source);
        }

        /// <summary>
        /// Sets DropTarget property on the specified System.Windows.DependencyObject to the specified INPDropTarget object.
        /// </summary>
        /// <param name="depObj">The System.Windows.DependencyObject on which to set the DropTarget property.</param>
        /// <param name="target">The INPDropTarget object to be assigned to the DropTarget property.</param>
        public static void SetDropTarget(DependencyObject depObj, INPDropTarget target)
        {
            // Goes through SetValue so OnDropTargetChanged runs, hooks the drag handlers and turns
            // on AllowDrop.
            depObj.SetValue(DropTargetProperty, target);
        }

        /// <summary>
        /// Clears DropTarget property on the specified System.Windows.DependencyObject.
        /// </summary>
        /// <param name="depObj">The System.Windows.DependencyObject on which to clear the DropTarget property.</param>
        public static void ClearDropTarget(DependencyObject depObj)
        {
            // Clearing the value triggers the null-new-value branch of OnDropTargetChanged, which
            // detaches handlers and turns AllowDrop off.
            depObj.ClearValue(DropTargetProperty);
        }

        /// <summary>
        /// Gets DragSource property on the specified System.Windows.DependencyObject.
        /// </summary>
        /// <param name="depObj">The System.Windows.DependencyObject from which to read the DragSource property.</param>
        /// <returns>Returns the INPDragSource depedencyobject that is the value of the property on the specified object.</returns>
        public static INPDragSource GetDragSource(DependencyObject depObj)
        {
            // The as cast yields null when the property is unset, which callers must keep in mind.
            return depObj.GetValue(DragSourceProperty) as INPDragSource;
        }

        /// <summary>
        /// Gets DropTarget property on the specified System.Windows.DependencyObject.
        /// </summary>
        /// <param name="depObj">The System.Windows.DependencyObject from which to read the DropTarget property.</param>
        /// <returns>Returns the INPDropTarget depedencyobject that is the value of the property on the specified object.</returns>
        public static INPDropTarget GetDropTarget(DependencyObject depObj)
        {
            return depObj.GetValue(DropTargetProperty) as INPDropTarget;
        }

        #endregion

        #region Event Handling

        // Whenever the DragSource property changes, attach the events that are required for
        // a drag source.
        static void OnDragSourceChanged (DependencyObject depObj,
                       DependencyPropertyChangedEventArgs args)
        {
            // The property is meant for UIElements; element is used below without a null check.
            UIElement element = depObj as UIElement;

            // Handlers are added only on a null-to-value change and removed only on a
            // value-to-null change, so an element holds at most one set of handlers.
            if (args.NewValue != null && args.OldValue == null)
            {
                element.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(DragSource_PreviewMouseLeftButtonDown);
                element.PreviewMouseMove += new MouseEventHandler(DragSource_PreviewMouseMove);
                element.PreviewMouseUp += new MouseButtonEventHandler(DragSource_PreviewMouseUp);
                INPDragSource source = args.NewValue as INPDragSource;
                // Gives the source a reference back to the element it is attached to.
                source.SourceUI = element;
            }
            else if (args.NewValue == null && args.OldValue != null)
            {
                // Removing with a new delegate works because delegates to the same static method
                // compare equal.
                element.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(DragSource_PreviewMouseLeftButtonDown);
                element.PreviewMouseMove -= new MouseEventHandler(DragSource_PreviewMouseMove);
                element.PreviewMouseUp -= new MouseButtonEventHandler(DragSource_PreviewMouseUp);
            }
        }

        static void DragSource_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A press followed by a release without passing the drag threshold resets mouseDown,
            // so no drag starts and capture is released.
            mouseDown = false;
            Mouse.Capture(null);
        }


        // Whenever the DropTarget property changes, attach all the events that are required for a
        // drop target.
        static void OnDropTargetChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            UIElement element = depObj as UIElement;
            if (element != null)
            {
                // Same transition rule as for drag sources: subscribe on null-to-value,
                // unsubscribe on value-to-null.
                if (args.NewValue != null && args.OldValue == null)
                {
                    element.PreviewDragEnter += new DragEventHandler(DropTarget_PreviewDragEnter);
                    element.PreviewDragOver += new DragEventHandler(DropTarget_PreviewDragOver);
                    element.PreviewDragLeave += new DragEventHandler(DropTarget_PreviewDragLeave);
                    element.PreviewDrop += new DragEventHandler(DropTarget_PreviewDrop);

                    // Without AllowDrop the element would never receive the drag events hooked
                    // above.
                    element.AllowDrop = true;
                    INPDropTarget target = args.NewValue as INPDropTarget;
                    target.TargetUI = element;
                }
                else if (args.NewValue == null && args.OldValue != null)
                {
                    element.PreviewDragEnter -= new DragEventHandler(DropTarget_PreviewDragEnter);
                    element.PreviewDragOver -= new DragEventHandler(DropTarget_PreviewDragOver);
                    element.PreviewDragLeave -= new DragEventHandler(DropTarget_PreviewDragLeave);
                    element.PreviewDrop -= new DragEventHandler(DropTarget_PreviewDrop);
                    element.AllowDrop = false;
                }
            }
        }

        static void targetElt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            INPDropTarget target = GetDropTarget(sender as DependencyObject);
            // Starts as the drop position relative to the target element.
            Point point = e.GetPosition(sender as UIElement);

            if (overlay != null)
            {
                Point relativePoint = e.GetPosition(overlay);
                // Subtracting the position relative to the overlay gives the overlay's top-left in
                // target coordinates, e.g. pointer at (200,150) in the target and (30,20) in the
                // overlay yields (170,130), so the item lands where its preview was drawn.
                point = new Point(point.X - relativePoint.X, point.Y - relativePoint.Y);
            }

            target.OnDropCompleted(e.Data, point);
            // The preview is removed after the target has handled the drop.
            RemovePreviewAdorner();
        }

        static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            INPDropTarget target = GetDropTarget(sender as DependencyObject);
            // The target is told about the leave before effects are updated and the preview is
            // dropped.
            target.OnDragLeave();

            if (!UpdateEffects(sender, e))
                return;

            // Removing the adorner here means a later DragEnter on this or another target starts a
            // fresh preview.
            RemovePreviewAdorner();
            e.Handled = true;
        }

        static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (!UpdateEffects(sender, e))
                return;

            if (overlay != null)
            {
                Point mousePoint = e.GetPosition(sender as UIElement);

                // Keeps the preview under the pointer at the same grip point: offset came from the
                // target's GetOffsetPoint at DragEnter.
                overlay.Left = mousePoint.X - offset.X;
                overlay.Top = mousePoint.Y - offset.Y;
            }

            // Marking the event handled keeps the effects chosen in UpdateEffects from being reset
            // further along the route.
            e.Handled = true;
        }

        static void DropTarget_PreviewDragEnter(object sender, DragEventArgs e)
        {
            INPDropTarget target = GetDropTarget(sender as DependencyObject);
            // The target is notified of every enter, even when it will reject the data.
            target.OnDragEnter(e.Data);

            if (!UpdateEffects(sender, e))
                return;
                                    
            // A null feedback UI means no preview adorner; the ghost window still follows the
            // cursor.
            UIElement feedbackUI = GetDropTarget(sender as DependencyObject).GetVisualFeedback(e.Data);
            if (feedbackUI != null)
            {
                // Overwrites the shared offset used at mouse press; DragStarted has already read
                // it before DoDragDrop, so packaging is not affected, but DragOver now uses the
                // target's value.
                offset = GetDropTarget(sender as DependencyObject).GetOffsetPoint(e.Data);
                // Replaces any existing preview so only one adorner exists at a time.
                CreatePreviewAdorner(sender as UIElement, feedbackUI);
            }
            
            e.Handled = true;
        }

        /// <summary>
        /// Sets e.Effects from the target's data check, the source's allowed effects and the Ctrl
        /// key.
        /// </summary>
        static bool UpdateEffects(object uiObject, DragEventArgs e)
        {
            // Does the DataObject support our our custom data?
            INPDropTarget target = GetDropTarget(uiObject as DependencyObject);

            if (!target.IsValidDataObject(e.Data))
            {
                // Data the target does not accept shows the no-drop effect.
                e.Effects = DragDropEffects.None;
                return true;
            }
            else
            {
                // Only Move and Copy are handled; an operation allowing neither gets None.
                if ((e.AllowedEffects & DragDropEffects.Move) == 0 &&
                    (e.AllowedEffects & DragDropEffects.Copy) == 0)
                {
                    e.Effects = DragDropEffects.None;
                    return true;
                }

                // When both are allowed Ctrl picks Copy, e.g. AllowedEffects Move|Copy with Ctrl
                // held gives Copy, without it Move; when only one is allowed, e.Effects is left as
                // the drag system set it.
                if ((e.AllowedEffects & DragDropEffects.Move) != 0 && (e.AllowedEffects & DragDropEffects.Copy) != 0)
                    e.Effects = (e.KeyStates & DragDropKeyStates.ControlKey) != 0 ?  DragDropEffects.Copy : DragDropEffects.Move;
            }
            return true;
        }
        static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            INPDragSource source = GetDragSource(sender as DependencyObject);
            // Non-draggable sources leave mouseDown unchanged, so no drag can start from this
            // press.
            if (!source.IsDraggable)
                return;

            // Size is taken from the pressed element only when it is a FrameworkElement; otherwise
            // the previous values stay until CreateDragDropWindow sets them.
            if (e.Source is FrameworkElement)
            {
                dragSourceWidth = (e.Source as FrameworkElement).ActualWidth;
                dragSourceHeight = (e.Source as FrameworkElement).ActualHeight;
            }
            draggedUIElem = e.Source as UIElement;

            // Start point is in the main window content's coordinates, the same space
            // IsDragGesture is given on each move.
            startPoint = e.GetPosition(GetTopContainer());
            // Grip point inside the pressed element; passed to GetDataObject in DragStarted.
            offset = e.GetPosition(draggedUIElem);

            // Arms the drag; only a later move with the button still down and past the threshold
            // starts it.
            mouseDown = true;
        }

        /// <summary>
        /// Starts the drag once all three hold: the press was accepted, the left button is still
        /// down and the pointer has left the threshold box around startPoint.
        /// </summary>
        static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Check to see if user is trying to drag - the reson for using a VerticalDragThreshold
            // and HorizontalDragThreshold as opposed to comparing the previous and new points is that the
            // user could be dragging at a slow speed and so comparing points is
            // not effective here. This approach fails if the user is trying to drag and reaches
            // the edge of the screen, but thats a contingency case.            
            if (mouseDown && e.LeftButton == MouseButtonState.Pressed &&
                IsDragGesture(e.GetPosition(GetTopContainer())))
            {
                INPDragSource source = GetDragSource(sender as DependencyObject);
                // Checked again because the source's draggable state can change between press and
                // move.
                if (!source.IsDraggable)
                    return;

                // If you want to cancel cancel the drag from your class 
                // listen for the QueryContinueDrag event, not the Cancel property on the EventArgs.
                // Setting it in the EventArgs has no effect on DoDragDrop
                DragStarted(sender as UIElement);
            }
        }

        /// <summary>
        /// Runs the whole drag synchronously: DoDragDrop does not return until the drop finishes or
        /// is cancelled, and the follow-up steps depend on that.
        /// </summary>
        static void DragStarted(UIElement uiElt)
        {
            // Cleared first so mouse moves raised while the drag runs do not start a second one.
            mouseDown = false;
            Mouse.Capture(uiElt);
            try
            {
                // Package the data.
                INPDragSource source = GetDragSource(uiElt);
                // A null data object means the source declined; nothing is shown, but the finally
                // block still cleans up.
                DataObject data = source.GetDataObject(draggedUIElem, offset);
                DragDropEffects allowedEffects = source.Effects;

                if (data != null)
                {
                    // The ghost window is built before the drag so it is visible from the first
                    // feedback event.
                    CreateDragDropWindow();
                    // GiveFeedback drives the copy icon and cursor; QueryContinueDrag is used to
                    // move the ghost with the pointer.
                    draggedUIElem.GiveFeedback += new GiveFeedbackEventHandler(draggedUIElem_GiveFeedback);
                    draggedUIElem.QueryContinueDrag += new QueryContinueDragEventHandler(draggedUIElem_QueryContinueDrag);
                    // Inititate the drag-and-drop operation.
                    DragDropEffects effects = DragDrop.DoDragDrop(draggedUIElem, data, allowedEffects);
                    // The source learns the final effect first, then the ghost animates away and
                    // any preview adorner is removed.
                    source.EndDrag(draggedUIElem, effects);
                    HideDragDropWindow(effects);
                    RemovePreviewAdorner();
                }
            }
            catch (Exception x)
            {
                // On failure the ghost is closed at once, without animation, before the exception
                // is handed to the shared handler.
                if (dragdropWindow != null)
                {
                    dragdropWindow.Close();
                    dragdropWindow = null;
                }
                Nokia.NokiaPhotos.ClassLibrary.NPExceptionHelper.ProcessUnhandledCommandHandlerException(x);
            }
            finally
            {
            // Handlers and capture are released on every path, including a declined or failed
            // drag, so the element is not left listening.
            draggedUIElem.QueryContinueDrag -= new QueryContinueDragEventHandler(draggedUIElem_QueryContinueDrag);
                draggedUIElem.GiveFeedback -= new GiveFeedbackEventHandler(draggedUIElem_GiveFeedback);

                Mouse.Capture(null);
                // Clearing the field means CreateDragDropWindow and other helpers must only run
                // while a drag is in progress.
                draggedUIElem = null;
            }
        }

        /// <summary>
        /// Ends the ghost with a 250 ms animation; closing happens in anim_Completed rather than
        /// here.
        /// </summary>
        private static void HideDragDropWindow(DragDropEffects effects)
        {
            //dropcomplete
            if (dragdropWindow != null)
            {
                // Only an exact Copy result counts as a completed drop here; any other result,
                // including Move and None, takes the fly-back branch.
                if ((effects == DragDropEffects.Copy))
                {
                    ScaleTransform scaleTransform;

                    scaleTransform = null;

                    // Reuses the ScaleTransform ShowDragCopyIcon may have installed so the shrink
                    // continues from the current scale.
                    if (dragdropWindow.RenderTransform == null)
                    {
                        scaleTransform = new ScaleTransform(1.0, 1.0);
                        dragdropWindow.RenderTransform = scaleTransform;
                        dragdropWindow.RenderTransformOrigin = new Point(0, 0);
                    }
                    else
                    {
                        scaleTransform = dragdropWindow.RenderTransform as ScaleTransform;
                    }
                    
                    //animate drop complete
                    if (scaleTransform != null)
                    {
                        // Shrinks both axes to zero with the same timeline; its Completed event
                        // closes the window.
                        DoubleAnimation animClose = new DoubleAnimation(0.0, TimeSpan.FromMilliseconds(250));
                        animClose.Completed += new EventHandler(anim_Completed);
                        scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animClose);
                        scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animClose);
                    }
                    else
                    {
                        // A render transform that is not a ScaleTransform cannot be animated this
                        // way, so the window closes immediately.
                        dragdropWindow.Close();
                        dragdropWindow = null;
                    }
                }
                else //cancelled
                {
                    // Flies the ghost back to ItemTopLeftPoint with deceleration, e.g. a list item
                    // at screen (100,200) sized 80x60 gives a target of (140,230) because that
                    // branch adds half the size.
                    DoubleAnimation xAnim = new DoubleAnimation(ItemTopLeftPoint.X, new Duration(TimeSpan.FromMilliseconds(250)));

                    xAnim.DecelerationRatio = 0.8;
                    dragdropWindow.BeginAnimation(Window.LeftProperty, xAnim);

                    DoubleAnimation yAnim = new DoubleAnimation(ItemTopLeftPoint.Y, new Duration(TimeSpan.FromMilliseconds(250)));
                    yAnim.DecelerationRatio = 0.8;
                    dragdropWindow.BeginAnimation(Window.TopProperty, yAnim);

                    // A fresh transform at full scale, so the fly-back also shrinks the ghost from
                    // 1.0 to 0 while it moves.
                    ScaleTransform scaleTransform = new ScaleTransform(1.0, 1.0);
                    dragdropWindow.RenderTransform = scaleTransform;
                    dragdropWindow.RenderTransformOrigin = new Point(0, 0);

                    DoubleAnimation animClose = new DoubleAnimation(0.0, TimeSpan.FromMilliseconds(250));
                    animClose.Completed += new EventHandler(anim_Completed);
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animClose);
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animClose);
                }
            }
        }

       

        /// <summary>
        /// Hooked to a timeline applied to both scale axes, so it can run more than once; the null
        /// check makes the later calls do nothing.
        /// </summary>
        private static void anim_Completed(object sender, EventArgs e)
        {
            if (dragdropWindow != null)
            {
                dragdropWindow.Close();
                dragdropWindow = null;
            }
        }

        private static void draggedUIElem_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // The copy icon follows the current effect: shown while the effect is Copy, hidden
            // once it changes away.
            if (e.Effects == DragDropEffects.Copy)
            {
                ShowDragCopyIcon();
                iconShown = true;
            }
            else if (iconShown)
            {
                HideDragCopyIcon();
                iconShown = false;
            }

            if (!cursorVisible)
            {
                // Hidden cursor is used for map items, where the ghost has been positioned to
                // stand in for the pointer.
                Mouse.SetCursor(Cursors.None);
            }
            else
            {
                Mouse.SetCursor(Cursors.Arrow);
            }

            // Without turning off default cursors, the system would override the cursor set above.
            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        /// <summary>
        /// Builds the semi-transparent ghost from the nearest matching ancestor of the dragged
        /// element, checked in this order: ListViewItem, TreeViewItem, MapItem, ListBoxItem; the
        /// first match decides the brush, size, cursor offset and copy icon.
        /// </summary>
        private static void CreateDragDropWindow()
        {
            // Does nothing if a ghost already exists, such as one still animating from a previous
            // drop.
            if (dragdropWindow == null)
            {
                //create a semi-transparent window to add image item
                //use this window to replace framework element ghost drag&drop

                ControlTemplate template = null;
                Grid grid = new Grid();

                //use ListViewItem or TreeViewItem to replace the drag source image
                Border border = new Border();
                // Resets the cursor settings to defaults; only the map-item branches below change
                // them.
                border.Name = "content_border";
                cursorVisible = true;
                cursorOffset = new Point(5, 5);
                cursorVisible = true;

                border.BorderBrush = Brushes.Transparent;
                border.BorderThickness = new Thickness(1);

                border.Background = Brushes.Transparent;

                Viewbox viewBox = new Viewbox();
                // Half opacity by default; the Viewbox scales the content uniformly to fit
                // 125x125, e.g. a 250x100 item shows at 125x50.
                viewBox.Opacity = 0.5;
                viewBox.MaxHeight = 125;
                viewBox.MaxWidth = 125;
                viewBox.Stretch = Stretch.Uniform;

                // small decides whether a copy icon is added; only the unlocked map item clears
                // it.
                bool small = true;
                string iconTag = null;
                Control control = null;
                bool mapItem = false;

                ListViewItem itemParent = ApplicationUtilities.FindParentFrameworkElement(draggedUIElem as FrameworkElement, typeof(ListViewItem)) as ListViewItem;
                if (itemParent != null)
                {                    
                    // Converts the item's top-left from main-window coordinates to screen
                    // coordinates for the fly-back target.
                    ItemTopLeftPoint = NPUIGlobals.MainWindow.PointToScreen(itemParent.TranslatePoint(new Point(0, 0), NPUIGlobals.MainWindow));
                    border.Background = new VisualBrush(itemParent);
                    dragSourceWidth = itemParent.ActualWidth;
                    dragSourceHeight = itemParent.ActualHeight;
                    // The ListViewItem target is shifted to the item's centre, matching the
                    // ghost's top-left origin shrinking there.
                    ItemTopLeftPoint.X += itemParent.ActualWidth / 2;
                    ItemTopLeftPoint.Y += itemParent.ActualHeight / 2;
                }
                else
                {
                    TreeViewItem treeItemParent = ApplicationUtilities.FindParentFrameworkElement(draggedUIElem as FrameworkElement, typeof(TreeViewItem)) as TreeViewItem;
                    if (treeItemParent != null)
                    {
                        ItemTopLeftPoint = NPUIGlobals.MainWindow.PointToScreen(treeItemParent.TranslatePoint(new Point(0, 0), NPUIGlobals.MainWindow));
                        border.Background = new VisualBrush(treeItemParent);
                        dragSourceWidth = treeItemParent.ActualWidth;
                        dragSourceHeight = treeItemParent.ActualHeight;
                        // Tree items keep their own size as the Viewbox limit instead of the 125
                        // default.
                        viewBox.MaxHeight = dragSourceHeight;
                        viewBox.MaxWidth = dragSourceWidth;
                    }
                    else
                    {
                        MapItem mapItemParent = ApplicationUtilities.FindParentFrameworkElement(draggedUIElem as FrameworkElement, typeof(MapItem)) as MapItem;

                        if (mapItemParent != null)
                        {

                            // GetBounds returns the map item's width and height as a point.
                            Point mapItemDimens = mapItemParent.GetBounds(); 
                            dragSourceWidth = mapItemDimens.X;
                            dragSourceHeight = mapItemDimens.Y;

                            //map item is unlocked
                            if (mapItemParent.Unlocked)
                            {
                                // the arrows are disabled
                                // and the cursor is hidden
                                mapItemParent.ArrowsEnabled = false;
                                cursorVisible = false;
                                // Places the ghost centred above the cursor with its bottom edge 1
                                // px above it, e.g. 60x40 gives (-30,-41).
                                cursorOffset = new Point(-dragSourceWidth / 2, -dragSourceHeight - 1.0);
                                // Moves the real cursor to the item's bottom centre so the ghost
                                // appears to stay where it was gripped.
                                SetCursorForDrag(mapItemParent, dragSourceWidth, dragSourceHeight);

                                viewBox.Opacity = 1;
                                viewBox.MaxHeight = dragSourceHeight;
                                viewBox.MaxWidth = dragSourceWidth;
                                // Full opacity and no scaling, so the unlocked item looks the same
                                // size while dragged.
                                viewBox.Stretch = Stretch.None;

                                small = false;
                            }
                            else
                            {
                                // Same placement as the unlocked case but with a 5 px gap below
                                // the ghost, and a copy icon is prepared.
                                cursorOffset = new Point(-dragSourceWidth / 2, -dragSourceHeight - 5.0);
                                cursorVisible = false;
                                SetCursorForDrag(mapItemParent, dragSourceWidth, dragSourceHeight);
                                
                                // A non-null Tag marks the icon so ShowDragCopyIcon and
                                // HideDragCopyIcon skip rescaling the window.
                                iconTag = "50";
                                control = new Control();
                                control.Template = Application.Current.MainWindow.FindResource("Drag_copy") as ControlTemplate;
                                control.Name = "Drag_copy";
                                control.Width = 40;
                                control.Height = 40;
                                control.HorizontalAlignment = HorizontalAlignment.Center;
                                control.VerticalAlignment = VerticalAlignment.Center;
                                control.Opacity = 0;
                                control.Margin = new Thickness(10, 10, 10, 10);
                                control.Tag = iconTag;
                            }

                        }
                        else
                        {
                            ListBoxItem lbItemParent = ApplicationUtilities.FindParentFrameworkElement(draggedUIElem as FrameworkElement, typeof(ListBoxItem)) as ListBoxItem;
                            if (lbItemParent != null)
                            {

                                // The ListBoxItem case uses a window template resource; if it is
                                // missing, the defaults from above remain.
                                template = Application.Current.MainWindow.FindResource("MapItemDraggingFrame") as ControlTemplate;

                                if (template != null)
                                {
                                    mapItem = true;
                                    // Fixed ghost size for this case; the content area is later
                                    // reduced by 10 to 64x44 and the icon is 27x27.
                                    dragSourceWidth = 74;
                                    dragSourceHeight = 54;
                                    viewBox.MaxHeight = dragSourceHeight;
                                    viewBox.MaxWidth = dragSourceWidth;
                                    viewBox.Stretch = Stretch.None;
                                    // Places the ghost up and to the left of the cursor by a fixed
                                    // amount instead of at its default (5,5).
                                    cursorOffset = new Point(-55, -76);
                                    cursorVisible = false;

                                    iconTag = "50";
                                    control = new Control();
                                    control.Template = Application.Current.MainWindow.FindResource("Drag_copy") as ControlTemplate;
                                    control.Name = "Drag_copy";
                                    control.Width = dragSourceHeight / 2;
                                    control.Height = dragSourceHeight / 2;
                                    control.HorizontalAlignment = HorizontalAlignment.Center;
                                    control.VerticalAlignment = VerticalAlignment.Center;
                                    control.Opacity = 0;
                                    control.Margin = new Thickness(10, 10, 10, 10);
                                    control.Tag = iconTag;
                                }
                            }
                        }

                        // Fly-back target for this branch is the dragged element's own top-left,
                        // not an item's centre.
                        ItemTopLeftPoint = NPUIGlobals.MainWindow.PointToScreen(draggedUIElem.TranslatePoint(new Point(0, 0), NPUIGlobals.MainWindow));

                        // No item brush was assigned in this branch, so the ghost paints the
                        // dragged element itself.
                        if (border.Background == Brushes.Transparent)
                            border.Background = new VisualBrush(draggedUIElem);

                    }
                }

                if (mapItem)
                {
                    // The templated frame takes 10 units, so the content is shrunk to fit inside
                    // it.
                    viewBox.Width = border.Width = (dragSourceWidth - 10);
                    viewBox.Height = border.Height = (dragSourceHeight - 10);
                }
                else
                {
                    viewBox.Width = border.Width = dragSourceWidth;
                    viewBox.Height = border.Height = dragSourceHeight;
                }
                viewBox.Child = border;
                
                grid.Children.Add(viewBox);

                if (small)
                {
                    // Default icon when no branch built one; its Tag is null, which lets the copy
                    // icon also shrink the whole window to half size.
                    if (control == null)
                    {
                        control = new Control();
                        control.Template = Application.Current.MainWindow.FindResource("Drag_copy") as ControlTemplate;
                        control.Name = "Drag_copy";
                        control.Width = 90;
                        control.Height = 90;
                        control.HorizontalAlignment = HorizontalAlignment.Left;
                        control.VerticalAlignment = VerticalAlignment.Top;
                        control.Opacity = 0;
                        control.Margin = new Thickness(10, 10, 0, 0);
                        control.Tag = iconTag;
                    }
                    // The icon is added after the Viewbox so it draws on top of the ghost.
                    grid.Children.Add(control);
                }


                dragdropWindow = new Window();

                if (mapItem)
                {
                    dragdropWindow.Template = template;
                }
                dragdropWindow.Content = grid;
                dragdropWindow.WindowStyle = WindowStyle.None;
                dragdropWindow.Background = Brushes.Transparent;
                // Transparency requires the borderless style set just above, and both must be set
                // before Show.
                dragdropWindow.AllowsTransparency = true;
                dragdropWindow.SizeToContent = SizeToContent.WidthAndHeight;
                dragdropWindow.ShowInTaskbar = false;
                dragdropWindow.Topmost = true;
                dragdropWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                // Position is set before Show so the ghost first appears at the cursor rather than
                // at a default spot.
                UpdateWindowLocation();
                dragdropWindow.Show();
                dragdropWindow.Loaded += new RoutedEventHandler(dragdropWindow_Loaded);
            }

        }

        

        /// <summary>
        /// Moves the cursor so it sits at the bottom centre of the element: with the cursor at
        /// (10,5) inside a 60x40 element it moves right by 20 and down by 35, landing at (30,40).
        /// </summary>
        private static void SetCursorForDrag(UIElement uie , double dragSourceWidth , double dragSourceHeight)
        {
            Win32.POINT mouseEntry;
            if (Win32.GetCursorPos(out mouseEntry))
            {
                 Point screenPos = new Point((double)mouseEntry.X, (double)mouseEntry.Y);
                 // Cursor position relative to the element, used to work out how far it must move.
                 System.Windows.Point p5 = uie.PointFromScreen(screenPos);
                 Win32.SetCursorPos((int)(mouseEntry.X + dragSourceWidth/2 - p5.X), (int)(mouseEntry.Y + dragSourceHeight - p5.Y));             
            }
        }
        static void dragdropWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private static void ShowDragCopyIcon()
        {
            //ctrlKeyPressed so show drag copy icon on DragDropWindow
            if (dragdropWindow != null)
            {
                // Finds the icon by the name given in CreateDragDropWindow; a ghost without one
                // does nothing here.
                Control control = ApplicationUtilities.FindNextChildElement(typeof(Control), dragdropWindow, "Drag_copy") as Control;
                if (control != null)
                {
                    // Fades the icon in over 100 ms.
                    control.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(100))));

                    // Only icons with a null Tag shrink the window; map-item icons leave the ghost
                    // at full size.
                    if (dragdropWindow != null && dragdropWindow.RenderTransform != null && dragdropWindow.RenderTransform is ScaleTransform && control.Tag == null)
                    {
                        ScaleTransform scaleTransform = dragdropWindow.RenderTransform as ScaleTransform;
                        // Starts the shrink only from full scale, so repeated feedback events do
                        // not restart an animation already under way.
                        if (scaleTransform.ScaleX == 1.0)
                        {
                            DoubleAnimation animScale = new DoubleAnimation(0.5, TimeSpan.FromMilliseconds(250));
                            dragdropWindow.RenderTransformOrigin = new Point(0, 0);
                            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animScale);
                            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animScale);
                        }
                    }
                    else
                    {
                        if (control.Tag == null)
                        {
                            // Installs a ScaleTransform the first time, which HideDragDropWindow
                            // later reuses for the drop animation.
                            ScaleTransform scaleTransform = new ScaleTransform(1.0, 1.0);
                            dragdropWindow.RenderTransform = scaleTransform;
                            dragdropWindow.RenderTransformOrigin = new Point(0, 0);
                            DoubleAnimation animScale = new DoubleAnimation(0.5, TimeSpan.FromMilliseconds(250));
                           
                            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animScale);
                            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animScale);
                        }
                        
                    }
                }
            }
        }

        private static void HideDragCopyIcon()
        {
            if (dragdropWindow != null)
            {
                Control control = ApplicationUtilities.FindNextChildElement(typeof(Control), dragdropWindow, "Drag_copy") as Control;
                if (control != null)
                {
                    // Fades out faster than it fades in, 40 ms against 100 ms.
                    control.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0.0, new Duration(TimeSpan.FromMilliseconds(40))));

                    if (dragdropWindow != null && dragdropWindow.RenderTransform != null && dragdropWindow.RenderTransform is ScaleTransform && control.Tag == null)
                    {
                        ScaleTransform scaleTransform = dragdropWindow.RenderTransform as ScaleTransform;
                        // Grows back only once the window has reached half scale, mirroring the
                        // check in ShowDragCopyIcon.
                        if (scaleTransform.ScaleX == 0.5)
                        {
                            DoubleAnimation animScale = new DoubleAnimation(1.0, TimeSpan.FromMilliseconds(250));
                            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animScale);
                            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animScale);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raised repeatedly while DoDragDrop runs, so the ghost follows the pointer.
        /// </summary>
        private static void draggedUIElem_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            UpdateWindowLocation();
        }

        private static void UpdateWindowLocation()
        {
            if (dragdropWindow != null)
            {
                Win32.POINT mouseEntry;
                if (!Win32.GetCursorPos(out mouseEntry))
                    return;
                
                // Window top-left equals cursor position plus cursorOffset, e.g. cursor (400,300)
                // with the default (5,5) puts it at (405,305).
                dragdropWindow.Left = mouseEntry.X + cursorOffset.X;
                dragdropWindow.Top = mouseEntry.Y + cursorOffset.Y;    
            }
        }

        private static void popUp_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as Window).DragMove();
        }

        /// <summary>
        /// A drag starts when the pointer moves strictly more than the system threshold on either
        /// axis; with a threshold of 4, moving 5 along X alone is enough.
        /// </summary>
        static bool IsDragGesture(Point point)
        {
            bool hGestureOccured = (Math.Abs(point.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance);
            bool vGestureOccured = (Math.Abs(point.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance);

            return hGestureOccured || vGestureOccured;
        }

        /// <summary>
        /// The main window's content is the shared reference for start and move points and for the
        /// adorner layer.
        /// </summary>
        static UIElement GetTopContainer()
        {
            return Application.Current.MainWindow.Content as UIElement;
        }

        #endregion

        #region Preview Window

        // Helper to create a preview window.
        static void CreatePreviewAdorner(UIElement adornedElt, UIElement feedbackUI)
        {
            // Removing first keeps a single overlay, since overlay holds only one reference.
            RemovePreviewAdorner();

            // The preview sits in the main content's adorner layer, so it can be drawn over any
            // target inside the window.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(GetTopContainer());
            overlay = new DropPreviewAdorner(feedbackUI, adornedElt);
            layer.Add(overlay);
        }

        // Helper to remove the mouse-following preview
        // AdornerLayer.
        static void RemovePreviewAdorner()
        {
            if (overlay != null)
            {
                // Removes from the same layer CreatePreviewAdorner used, then clears the field so
                // DragOver and PreviewDrop stop using the old preview.
                AdornerLayer.GetAdornerLayer(GetTopContainer()).Remove(overlay);
                overlay = null;
            }
        }
        #endregion
    }
}
