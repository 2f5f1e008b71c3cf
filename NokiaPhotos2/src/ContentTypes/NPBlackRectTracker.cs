/*
 * Lets the user draw a rectangle on a Canvas by dragging with the left button, turns it into a
 * tracker rectangle with resize thumbs, and lets it be moved and resized inside the canvas bounds.
 * Setting IsEnabled to true hooks the mouse handlers on the parent canvas. A press over the
 * tracker starts a move; any other press draws a gray rubber band, and on release a band larger
 * than 15 by 15 becomes the tracker through CreateTracker and SetTrackerPos. Thumb drags go
 * through HandleThumbTrack, then AdjustRect applies the aspect ratio and SetTrackerPos places the
 * thumbs and raises TrackerChanged. A nonzero ratio height locks the ratio to corner thumbs; a
 * zero height allows free sizing with middle thumbs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;

using System.Windows.Controls.Primitives;

namespace Nokia.NokiaPhotos.ContentTypes
{
	public class NPRectTracker
	{
		public Rectangle Tracker
		{
			get { return tracker; }
		}

		/// <summary>
		/// CornersOnly places the four corner thumbs and All also places the four middle ones; with
		/// None, SetTrackerPos, RemoveTracker and CreateTracker skip the thumbs.
		/// </summary>
		public enum ENPThumbVisibility
		{
			CornersOnly=1,
			All=2,
			None=3
		} ;

		private Point mouseLeftDownPoint;	//holds point where left mouse button was pressed
		/// <summary>
		/// It is set to the mouse position at the press and after each move step, so each step adds
		/// only the distance moved since the previous MouseMove.
		/// </summary>
		private Point mousePrevPoint;		//holds last tracker's left/top position

		private Rectangle tracker;
		/// <summary>
		/// Non-null only while a new rectangle is being drawn: it is created on the first MouseMove
		/// after a press off the tracker and is dropped on release or when IsEnabled is set.
		/// </summary>
		private Shape rubberBand;

		/// <summary>
		/// True from a press on the tracker until the button is released; while true, MouseMove
		/// moves the tracker instead of drawing a band.
		/// </summary>
		private bool dragging;

		Thumb topLeft, topRight;
		Thumb bottomLeft, bottomRight;
		Thumb topMiddle, rightMiddle, bottomMiddle, leftMiddle;

		Cursor oldCursor;

		private Canvas parentElement;
		private bool isEnabled;
		/// <summary>
		/// Sizes shown in the thumb tooltip are measured in this element's coordinates; null gives
		/// a size of 0,0.
		/// </summary>
		private FrameworkElement hostedElement;

		/// <summary>
		/// A Height of 0 means free sizing; otherwise AdjustRect keeps width over height at Width
		/// over Height.
		/// </summary>
		private Size aspectRatio;

		private ENPThumbVisibility thumbMode = ENPThumbVisibility.All;

		/// <summary>
		/// One tooltip is shared and reattached to whichever thumb is being dragged.
		/// </summary>
		ToolTip trackerSize = new ToolTip();
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                // Any change of the enabled state first discards the current tracker and any
                // half-drawn rubber band.
                RemoveTracker();
                
        		if (rubberBand != null)
                {
                    parentElement.Children.Remove(rubberBand);
                    rubberBand = null;
                }
                
                if(!isEnabled)
                {
                    parentElement.MouseLeftButtonDown -= new MouseButtonEventHandler(OnLeftButtonDown);
                    parentElement.MouseLeftButtonUp -= new MouseButtonEventHandler(OnLeftButtonUp);
                    parentElement.MouseMove -= new MouseEventHandler(OnMouseMove);
                    return;
                }

                parentElement.MouseLeftButtonDown += new MouseButtonEventHandler(OnLeftButtonDown);
                parentElement.MouseLeftButtonUp += new MouseButtonEventHandler(OnLeftButtonUp);
                parentElement.MouseMove += new MouseEventHandler(OnMouseMove);
            }
        }

		/// <summary>
		/// The tracker is still null here, so SetAspectRatio only stores the ratio; the thumbs are
		/// built now but go onto the canvas only in CreateTracker.
		/// </summary>
		public NPRectTracker(Canvas parent, Size aspect, FrameworkElement hosted)
		{
			parentElement = parent;
			hostedElement = hosted;

			SetAspectRatio(aspect);
			InitThumbs();
		}

		// init values 
		public void SetAspectRatio(Size aspect)
		{
			// The ratio is stored before the null check, so a ratio set while there is no tracker
			// still applies when later rectangles go through AdjustRect.
			aspectRatio = aspect;
			if (tracker == null)
				return;

			bool isLandscape = IsLandscape(tracker);
			double h = aspectRatio.Height;
			double w = aspectRatio.Width;
			//unrestricted is 0:0

			// if ratio  W:0
			if (aspectRatio.Height != 0)
			{
				// A fixed ratio shows only the corners; SetTrackerRatio below then removes the
				// middle thumbs from the canvas.
				thumbMode = ENPThumbVisibility.CornersOnly;
			}
			//unresctricted ratio || 0:X
			else
			{
				thumbMode = ENPThumbVisibility.All;

				if (h == 0 && w != aspect.Width)
				{
					if ((isLandscape && aspect.Width != 0) || (!isLandscape && aspect.Width == 0))
					{
						double temp = tracker.Height;
						tracker.Height = tracker.Width;
						tracker.Width = temp;
					}
				}
			}
			// Replays a zero drag on the bottom-right thumb, so the current tracker is refit
			// through AdjustRect and its thumbs are placed again.
			SetTrackerRatio();
		}

		private bool IsLandscape(Rectangle rect)
		{
			return rect.Width > rect.Height;
		}

		private void SetTrackerRatio()
		{
			if (tracker != null)
			{
				if (aspectRatio.Height == 0)
				{
					AddMiddleThumbs();
					// Middle thumbs are added before the replay so SetTrackerPos places them too.
					HandleThumbTrack(bottomRight, new DragDeltaEventArgs(0,0));
				}
				else
				{
					HandleThumbTrack(bottomRight, new DragDeltaEventArgs(0, 0));
					RemoveMiddleThumbs();
				}
			}
		}

		private void InitThumbs()
		{
			// BuildThumb skips fields already set, so each thumb is created once and reused for
			// every tracker.
			BuildThumb(ref topLeft, Cursors.SizeNWSE);
			BuildThumb(ref topRight, Cursors.SizeNESW);
			BuildThumb(ref bottomLeft, Cursors.SizeNESW);
			BuildThumb(ref bottomRight, Cursors.SizeNWSE);

			BuildThumb(ref topMiddle, Cursors.SizeNS);
			BuildThumb(ref bottomMiddle, Cursors.SizeNS);
			BuildThumb(ref leftMiddle, Cursors.SizeWE);
			BuildThumb(ref rightMiddle, Cursors.SizeWE);

			// hookup events on corner thumbs
			bottomLeft.DragDelta += new DragDeltaEventHandler(HandleThumbTrack);
			bottomRight.DragDelta += new DragDeltaEventHandler(HandleThumbTrack);
			topRight.DragDelta += new DragDeltaEventHandler(HandleThumbTrack);

			topMiddle.DragDelta += new DragDeltaEventHandler(HandleThumbTrack);
			bottomMiddle.DragDelta += new DragDeltaEventHandler(HandleThumbTrack);
			leftMiddle.DragDelta += new DragDeltaEventHandler(HandleThumbTrack);
			rightMiddle.DragDelta += new DragDeltaEventHandler(HandleThumbTrack);

			topLeft.DragDelta += new DragDeltaEventHandler(HandleThumbTrack);

			// HandleThumbTrack picks the edges to move by the letters in these names: l, t, b and
			// r for the sides and m for a middle thumb. For example, "tl" moves the top and left
			// edges, while "rm" moves only the right edge.
			topLeft.Name = "tl";
			bottomLeft.Name = "bl";
			bottomRight.Name = "br";
			topRight.Name = "tr";
			topMiddle.Name = "tm";
			bottomMiddle.Name = "bm";
			leftMiddle.Name = "lm";
			rightMiddle.Name = "rm";
		}

		private void BuildThumb(ref Thumb cornerThumb, Cursor customizedCursor)
		{
			if (cornerThumb != null) 
				return;

			cornerThumb = new Thumb();
			// FindResource throws if the main window and the application resources have no
			// "ThumbTemplate".
			cornerThumb.Template = (ControlTemplate)Application.Current.MainWindow.FindResource("ThumbTemplate");			//look for in App resources
			cornerThumb.Cursor = customizedCursor;		
			cornerThumb.Height = cornerThumb.Width = 10;
			cornerThumb.Opacity = 0.4;
			cornerThumb.Background = new SolidColorBrush(Colors.Red);
		}

		/// <summary>
		/// Resizes the tracker from the moved edges of the dragged thumb and then places it again.
		/// Thumbs added with DragDeltaEventArgs(0, 0) only refit and reposition it.
		/// </summary>
		private void HandleThumbTrack(object sender, DragDeltaEventArgs args)
		{
			Thumb cornerThumb = sender as Thumb;

			if (cornerThumb == null || tracker == null) 
                return;

			double trackerTop = Canvas.GetTop(tracker);
			double trackerLeft = Canvas.GetLeft(tracker);

			//trim trackerSize 
			Size trackerHostSize = GetHostSize();
			// The size is shown truncated to whole units.
			trackerSize.Content = String.Format("{0},{1}", (int)trackerHostSize.Width, (int)trackerHostSize.Height);
			cornerThumb.ToolTip = trackerSize;

			//trim vertical movement
			double newHorizontalPos = Math.Max(Canvas.GetLeft(tracker) + args.HorizontalChange, 0);
			double newVerticalPos = Math.Max(Canvas.GetTop(tracker) + args.VerticalChange, 0);

			double trackerBottom = Math.Min(Canvas.GetTop(tracker) + args.VerticalChange + tracker.Height, parentElement.ActualHeight);
			double trackerRight = Math.Min(Canvas.GetLeft(tracker) + args.HorizontalChange + tracker.Width, parentElement.ActualWidth);

			//determine changes
			bool horizontalChange = false;
			bool verticalChange = false;

			bool horizontalMidUsed = false;
			bool verticalMidUsed = false;

			//1 step left 
			if (cornerThumb.Name.Contains("l"))
			{
				// On the left edge the width changes opposite to the pointer: with width 100, a
				// change of -20 gives width 120 and a left edge 20 further left. The width changes
				// only while the clamped left stays above 0 and the result stays above 1.
				horizontalChange = (tracker.Width - args.HorizontalChange) > 1;
				if (newHorizontalPos > 0)
                {
                    if (horizontalChange)
                    {
                        tracker.Width -= args.HorizontalChange;
                    }
				}

				// A change that would leave the width at 1 or less keeps the old left edge.
				newHorizontalPos = horizontalChange ? newHorizontalPos : trackerLeft;
				// Marks the left edge as already decided, so the middle-thumb step below does not
				// reset it.
				horizontalMidUsed = true;
			}

			//1 step top
			if (cornerThumb.Name.Contains("t"))
			{
				verticalChange = (tracker.Height - args.VerticalChange) > 1;
				if (newVerticalPos > 0)
                {
                    if (verticalChange)
                    {
                        tracker.Height -= args.VerticalChange;
                    }
				}

				newVerticalPos = verticalChange ? newVerticalPos : trackerTop;
				verticalMidUsed = true;
			}

			//1 step bottom
			if (cornerThumb.Name.Contains("b"))
			{
				verticalChange = (tracker.Height + args.VerticalChange) > 1;
				// The bottom grows or shrinks only while its clamped position is still inside the
				// canvas height.
				if (trackerBottom < parentElement.ActualHeight)
                {
                    if (verticalChange)
                    {
                        tracker.Height += args.VerticalChange;
                    }
				}
				// Dragging the bottom edge never moves the top.
				newVerticalPos = trackerTop;	//avoid snapping on top
			}

			//1 step right
			if (cornerThumb.Name.Contains("r"))
			{
				horizontalChange = (tracker.Width + args.HorizontalChange) > 1;
				if (trackerRight < parentElement.ActualWidth)
                {
                    if (horizontalChange)
                    {
                        tracker.Width += args.HorizontalChange;
                    }
				}

				newHorizontalPos = trackerLeft;
			}

			//middle thumbs, determine left not updated
			if (cornerThumb.Name.Contains("m"))
			{
				// For "tm" and "bm" no branch above decides the left edge, so it is reset here; a
				// sideways wobble of 7 while dragging "tm" leaves left unchanged. "lm" and "rm"
				// reset the top in the same way.
				if(!horizontalMidUsed)		// if still needs update with defaults
					newHorizontalPos = trackerLeft;		//avoid snapping left

				if(!verticalMidUsed)		// if still needs update with defaults
					newVerticalPos = trackerTop;	//avoid snapping top
			}

			// The ratio is applied after the size change, by deriving the width from the new
			// height.
			AdjustRect(tracker);
			SetTrackerPos(newHorizontalPos, newVerticalPos);
		}

		/// <summary>
		/// Maps the tracker's top-left and bottom-right corners into the hosted element's
		/// coordinates and subtracts them, so any scaling between the two shows up: over a host
		/// drawn at half size, a tracker 100 wide reports 200.
		/// </summary>
		private Size GetHostSize()
		{
			if (hostedElement == null)
				return new Size(0, 0);	// no host => not defined size

			double trackerTop = Canvas.GetTop(Tracker);
			double trackerLeft = Canvas.GetLeft(Tracker);
			double trackerWidth = Tracker.Width;
			double trackerHeight = Tracker.Height;

			Point hostedPointTop = parentElement.TranslatePoint(new Point(trackerLeft, trackerTop), hostedElement);
			Point hostedPointBottom = parentElement.TranslatePoint(new Point(trackerLeft + trackerWidth, trackerTop + trackerHeight), hostedElement);

			return new Size(hostedPointBottom.X - hostedPointTop.X, hostedPointBottom.Y - hostedPointTop.Y);
		}

		/// <summary>
		/// Each thumb is centered on its corner or edge by subtracting half its size: with 10 by 10
		/// thumbs and a tracker at 50,40 that is 100 by 60, the bottom-right thumb goes to 145,95.
		/// </summary>
		private void SetTrackerPos(double left, double top)
		{
			Canvas.SetLeft(tracker, left);
			Canvas.SetTop(tracker, top);

			//visual thumbs
			if(thumbMode != ENPThumbVisibility.None)
			{
				Canvas.SetTop(topLeft, top - topLeft.Height / 2);
				Canvas.SetLeft(topLeft, left - topLeft.Width / 2);

				Canvas.SetTop(bottomLeft, top + tracker.Height - bottomLeft.Height / 2);
				Canvas.SetLeft(bottomLeft, left - bottomLeft.Width / 2);

				Canvas.SetTop(bottomRight, top + tracker.Height - bottomLeft.Height / 2);
				Canvas.SetLeft(bottomRight, left + tracker.Width - bottomRight.Width / 2);

				Canvas.SetTop(topRight, top - topRight.Height / 2);
				Canvas.SetLeft(topRight, left + tracker.Width - topRight.Width / 2);

				if (thumbMode == ENPThumbVisibility.All)
				{
					Canvas.SetTop(topMiddle, top - topMiddle.Height / 2);
					Canvas.SetLeft(topMiddle, left + tracker.Width / 2 - topMiddle.Width / 2);

					Canvas.SetTop(bottomMiddle, top + tracker.Height - bottomMiddle.Height / 2);
					Canvas.SetLeft(bottomMiddle, left + tracker.Width / 2 - bottomMiddle.Width / 2);

					Canvas.SetTop(leftMiddle, top + tracker.Height / 2 - leftMiddle.Height / 2);
					Canvas.SetLeft(leftMiddle, left - leftMiddle.Width / 2);

					Canvas.SetTop(rightMiddle, top + tracker.Height / 2 - rightMiddle.Height / 2);
					Canvas.SetLeft(rightMiddle, left + tracker.Width - rightMiddle.Width / 2);
				}
			}

			// Every placement raises TrackerChanged, including the zero-change refits.
			OnTrackerChanged();
		}

		protected void OnLeftButtonDown(object sender, MouseEventArgs args)
		{
			// Presses are ignored while the canvas already holds the capture or the tracker is
			// disabled.
			if (!parentElement.IsMouseCaptured && isEnabled)
			{
				// create the new rectangle, but only if the mouse is not hovering over a shape
				if (tracker != null)
				{
					IInputElement hitShape = parentElement.InputHitTest(args.GetPosition(parentElement));

					// Only a hit on the rectangle named "Tracker" in CreateTracker starts a move;
					// any other press leads to a new rubber band on the next move.
					if (hitShape is Rectangle && ((Rectangle)hitShape).Name == "Tracker")
					{
						dragging = true;
						mousePrevPoint = args.GetPosition(parentElement);
						oldCursor = parentElement.Cursor;
						parentElement.Cursor = Cursors.SizeAll;
					}
				}

				//create rectangle
				mouseLeftDownPoint = args.GetPosition(parentElement);
				// The capture is taken for both moving and drawing, so MouseMove and
				// MouseLeftButtonUp keep arriving when the pointer leaves the canvas.
				parentElement.CaptureMouse();
			}
		}

		protected void OnLeftButtonUp(object sender, MouseEventArgs args)
		{
			if (parentElement.IsMouseCaptured && rubberBand != null && !dragging)
			{
				double rubberLeft = Canvas.GetLeft(rubberBand);
				double rubberTop = Canvas.GetTop(rubberBand);
                
				// remove the rectangle and use it as a tracker
				parentElement.Children.Remove(rubberBand);

                // A band 15 or less in either dimension is discarded, and the previous tracker, if
                // any, stays.
                if(rubberBand.ActualHeight > 15 && rubberBand.ActualWidth > 15)
				{
					CreateTracker();
					// CreateTracker copies the band's size; SetTrackerPos then puts the tracker
					// and its thumbs at the band's position.
					SetTrackerPos(rubberLeft, rubberTop);
				}
				
				rubberBand = null;
			}
			else if (parentElement.IsMouseCaptured && dragging)
			{
				dragging = false;
				parentElement.Cursor = oldCursor;
			}

			// The capture is released on every button-up, whatever the state.
			parentElement.ReleaseMouseCapture();
		}

		protected void OnMouseMove(object sender, MouseEventArgs args)
		{
			if (parentElement.IsMouseCaptured)
			{
				Point mousePoint = args.GetPosition(parentElement);
				// if the tracker has not already been created
				if (rubberBand == null && !dragging)
				{

					// create a sizing rectangle
					rubberBand = new Rectangle();
					rubberBand.Stroke = new SolidColorBrush(Colors.LightGray);
					parentElement.Children.Add(rubberBand);
				}

				// The band spans from the press point to the current point in any direction: a
				// press at 100,80 and a pointer at 60,120 give left 60, top 80 and 40 by 40.
				double width = Math.Abs(mouseLeftDownPoint.X - mousePoint.X);
				double height = Math.Abs(mouseLeftDownPoint.Y - mousePoint.Y);

				double left = Math.Min(mouseLeftDownPoint.X, mousePoint.X);
				double top = Math.Min(mouseLeftDownPoint.Y, mousePoint.Y);

				//drag
				if (dragging)
				{
					// A move adds the pointer's travel since the previous step to the tracker's
					// current position.
					left = Canvas.GetLeft(tracker) + (mousePoint.X - mousePrevPoint.X);
					top = Canvas.GetTop(tracker) + (mousePoint.Y - mousePrevPoint.Y);

					//check edges on drag
					left = Math.Max(left, 0);
					// A move that would push past the right edge keeps the old left. A move past
					// the bottom edge keeps the old top.
					if (left + tracker.Width > parentElement.ActualWidth)
					{
						left = Canvas.GetLeft(tracker);
					}

					top = Math.Max(top, 0);
					if (top + tracker.Height > parentElement.ActualHeight)
					{
						top = Canvas.GetTop(tracker);
					}
					SetTrackerPos(left, top);

					mousePrevPoint = mousePoint;
				}
				//sizing rectangle
				else
				{
					rubberBand.Width = width;
					rubberBand.Height = height;
					// The band follows the ratio while it is drawn, so the tracker made from it
					// starts at that ratio.
					AdjustRect((Rectangle)rubberBand);

					Canvas.SetLeft(rubberBand, left);
					Canvas.SetTop(rubberBand, top);
				}
			}     
		}

		// squash the desired rect limits to allowed min/max with respect to the ratio
		private void AdjustRect(Rectangle rect)
		{
			// Derives the width from the height: with a 4:3 ratio, a height of 60 gives a width of
			// 80. A ratio height of 0 leaves the rectangle unchanged.
			if (aspectRatio.Height != 0)
			{
				if (rect.Width / aspectRatio.Width != rect.Height / aspectRatio.Height)
				{
					rect.Width = (rect.Height / aspectRatio.Height) * aspectRatio.Width;
				}
			}
		}

		void tracker_MouseLeave(object sender, MouseEventArgs e)
		{
			if(tracker != null)
				tracker.Cursor = oldCursor;
		}

		void tracker_MouseEnter(object sender, MouseEventArgs e)
		{
			oldCursor = tracker.Cursor;
			tracker.Cursor = Cursors.SizeAll;
		}

		/// <summary>
		/// Releases the capture, then takes the tracker and its thumbs off the canvas. The thumb
		/// objects stay in their fields for the next CreateTracker; with no tracker, only the
		/// capture is released.
		/// </summary>
		public void RemoveTracker()
		{
			parentElement.ReleaseMouseCapture();

			if (tracker != null)
			{
				if (thumbMode != ENPThumbVisibility.None)
				{
					//remove thumbs
					parentElement.Children.Remove(topLeft);
					parentElement.Children.Remove(bottomLeft);
					parentElement.Children.Remove(bottomRight);
					parentElement.Children.Remove(topRight);

					RemoveMiddleThumbs();
				}

				parentElement.Children.Remove(tracker);
				tracker = null;
			}
		}

		private void RemoveMiddleThumbs()
		{
			// The top middle thumb stands for all four, since the four are only added and removed
			// together.
			if (parentElement.Children.Contains(topMiddle))
			{
				parentElement.Children.Remove(topMiddle);
				parentElement.Children.Remove(bottomMiddle);
				parentElement.Children.Remove(leftMiddle);
				parentElement.Children.Remove(rightMiddle);
			}
		}

		private void AddMiddleThumbs()
		{
			if (!parentElement.Children.Contains(topMiddle))
			{
				parentElement.Children.Add(topMiddle);
				parentElement.Children.Add(bottomMiddle);
				parentElement.Children.Add(leftMiddle);
				parentElement.Children.Add(rightMiddle);
			}
		}


		private void CreateTracker()
		{
			RemoveTracker();

			tracker = new Rectangle();
			tracker.MouseEnter += new MouseEventHandler(tracker_MouseEnter);
			tracker.MouseLeave += new MouseEventHandler(tracker_MouseLeave);

			tracker.Stroke = new SolidColorBrush(Colors.Red);
			tracker.StrokeDashArray = new DoubleCollection(new double[] { 3, 3 });
			tracker.Fill = new SolidColorBrush(Colors.Gray);
			tracker.Name = "Tracker";
			tracker.Opacity = 0.4;

			// The size comes from the rubber band, so this needs a band to exist; OnLeftButtonUp
			// calls this only when one exists.
			tracker.Height = rubberBand.Height;
			tracker.Width = rubberBand.Width;

			if (thumbMode != ENPThumbVisibility.None)
			{
				// The tracker is added before its thumbs, so the thumbs come later among the
				// canvas children and draw on top of it.
				parentElement.Children.Add(tracker);
				parentElement.Children.Add(topLeft);
				parentElement.Children.Add(bottomLeft);
				parentElement.Children.Add(bottomRight);
				parentElement.Children.Add(topRight);

				// Middle thumbs appear only when sizing is free.
				if (thumbMode == ENPThumbVisibility.All && aspectRatio.Height == 0)
				{
					AddMiddleThumbs();
				}
			}
		}

		#region Event to listen outside the class

		public event EventHandler<TrackerArgs> TrackerChanged;
		protected void OnTrackerChanged()
		{
			if (TrackerChanged != null)
			{
				// The event carries the tracker's size and its left and top on the canvas.
				TrackerChanged(this, new TrackerArgs(new Size(Tracker.Width, tracker.Height),
													  new Point(Canvas.GetLeft(tracker), Canvas.GetTop(tracker))));
			}
		}
		#endregion
	}

	/// <summary>
	/// Holds the tracker size and canvas position reported by TrackerChanged; both fields are
	/// read-only.
	/// </summary>
	public class TrackerArgs : EventArgs
	{
		public readonly Size trackerSize;
		public readonly Point trackerLocation;
		public TrackerArgs(Size size, Point location)
		{
			trackerSize = size;
			trackerLocation = location;
		}
	}
}
