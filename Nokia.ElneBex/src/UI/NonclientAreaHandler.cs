/*
 * Gives borderless WPF windows caption and border behaviour in managed code. WindowHelpers wraps
 * DragMove so that its COM and invalid-operation failures become a false return.
 * CustomNCAreaHandler hooks a window's mouse events and caption command bindings, so a left press
 * on a named caption element closes, minimizes, maximizes, restores or drags the window. In
 * resizable windows, or the one named MILEDEX3MainWindow, a press near the right or bottom edge
 * captures the mouse, and later moves resize the window until the button is released. The cursor
 * shape, set on enter and move, is the state that decides which edge is being dragged.
 */
using System;using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Nokia.NNGuiDefLib;

namespace Nokia.ElneBex.UI
{
	public class WindowHelpers
	{
		private WindowHelpers()
		{}

		/// <summary>
		/// Invoked the pc suite dialog's DragMove command in a try/catch block
		/// because of a communications error which DragMove is known to randomely
		/// throw when mouse up operations are followed with fast mouse down outside
		/// the allow "double click area"
		/// </summary>
		/// <param name="dragWindow">Window to be dragged</param>
		/// <returns>Was the operation successful</returns>
		public static bool TryDragMove(Window dragWindow)
		{
			try
			{
				dragWindow.DragMove();
			}
			catch (System.Runtime.InteropServices.COMException) 
			{
				return false;
			}
			catch (System.InvalidOperationException) 
			{
				// WPF's DragMove throws this when the left button is no longer down, for example
				// if it was released before the call.
				return false;
			}

			return true;
		}
	}


	public class CustomNCAreaHandler
	{
		public interface ICallBack
		{
			/// <summary>
			/// Setting bResumeClosing to false cancels a close requested through the caption close
			/// command; a press on closeButton closes without asking.
			/// </summary>
			void OnCloseWindow(ref bool bResumeClosing);
		}

		/// <summary>
		/// Width of the band along the right and bottom edges that counts as a resize border; only
		/// those two edges and their shared corner resize.
		/// </summary>
		const Int32 _borderTHold = 4;    // pixels
	
		/// <summary>
		/// A window with this Name gets resize handling even when its ResizeMode forbids resizing.
		/// </summary>
		const string MILEDEX3_MAIN_WINDOW_NAME = "MILEDEX3MainWindow";
		
		private Window wnd;
		/// <summary>
		/// The arrow cursor marks "not over a border"; a press while the window shows it never
		/// starts a resize.
		/// </summary>
		private Cursor _defCursor;
		/// <summary>
		/// Window-relative position of the previous resize step; each move adds only the delta
		/// since this point.
		/// </summary>
		private Point _lastPoint;

		/// <summary>
		/// Filled in automatically when the window itself implements ICallBack, and consulted only
		/// by the close command.
		/// </summary>
		public ICallBack CallBack;
	
		public CustomNCAreaHandler(Window wnd)
		{
			this.wnd = wnd;

			if(wnd is ICallBack)
			{
                CallBack = wnd as ICallBack;
			}

			_defCursor = Cursors.Arrow;

			// handle moving
            wnd.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);

			// Resize and double-click handlers are attached only here, so ResizeMode and Name must
			// be set before the handler is constructed; changing them later adds no handlers.
			if (this.wnd.ResizeMode == ResizeMode.CanResize ||
				this.wnd.ResizeMode == ResizeMode.CanResizeWithGrip ||
				this.wnd.Name == MILEDEX3_MAIN_WINDOW_NAME)
			{
                wnd.MouseEnter += new MouseEventHandler(OnMouseEnter);
				wnd.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseUp);
				wnd.MouseMove += new MouseEventHandler(OnMouseMove);
				wnd.MouseLeave += new MouseEventHandler(OnMouseLeave);
				wnd.MouseDoubleClick += new MouseButtonEventHandler(OnMouseDoubleClick);
			}
			
			wnd.CommandBindings.Add( new CommandBinding( Commands.WindowCaptionCloseCommand, OnCloseWindow ) );
			wnd.CommandBindings.Add( new CommandBinding( Commands.WindowCaptionMinimizeCommand, OnMinimizeWindow ) );
			wnd.CommandBindings.Add( new CommandBinding( Commands.WindowCaptionMaximizeCommand, OnMaximizeWindow ) );
			wnd.CommandBindings.Add( new CommandBinding( Commands.WindowCaptionRestoreCommand, OnRestoreWindow ) );		
			wnd.CommandBindings.Add( new CommandBinding( Commands.WindowCaptionHelpCommand, OnHelpWindow ) );
			wnd.CommandBindings.Add( new CommandBinding( Commands.WindowCaptionMinimizeToTrayCommand, OnMinimizeToTrayWindow ) );
		}

		protected void OnMouseLeftButtonDown(Object o, MouseEventArgs e)
		{
			FrameworkElement sourceElt = e.OriginalSource as FrameworkElement;
			if (sourceElt != null)
			{
				// Buttons are matched by the Name of the element actually clicked, so a click on
				// an unnamed child inside a named button does not match.
				if (sourceElt.Name == "closeButton")
				{
					wnd.Close();
				}
				else if (sourceElt.Name == "minimizeButton")
				{
					wnd.WindowState = WindowState.Minimized;
				}
				else if (sourceElt.Name == "maximizeButton")
				{
					wnd.WindowState = WindowState.Maximized;
				}
				else if (sourceElt.Name == "restoreButton")
				{
					wnd.WindowState = WindowState.Normal;
				}
				else if (sourceElt.Name == "caption")
				{
					WindowHelpers.TryDragMove(wnd);
				}
				else if (wnd.ResizeMode == ResizeMode.CanResize || 
					wnd.ResizeMode == ResizeMode.CanResizeWithGrip||
					wnd.Name == MILEDEX3_MAIN_WINDOW_NAME)
				{
					if (wnd.Cursor == _defCursor)
					{
						return;
					}

					// Starting point for the first resize delta in OnMouseMove.
					_lastPoint = e.GetPosition(wnd);

					object captured = Mouse.Captured;

					// If the grid named ProgressComboBoxRoot holds capture, that capture is left
					// in place and no resize starts.
					if (captured is Grid && (captured as Grid).Name == "ProgressComboBoxRoot") {
						return;
					}

					// Capture keeps mouse moves arriving at the window even outside its bounds,
					// until OnMouseUp releases it.
					wnd.CaptureMouse();
					
				}
			}
		}

		protected void OnMouseEnter(Object o, MouseEventArgs e)
		{
			Point pt = e.GetPosition(wnd);

			if (wnd.ResizeMode == ResizeMode.CanResize ||
				wnd.ResizeMode == ResizeMode.CanResizeWithGrip ||
				wnd.Name == MILEDEX3_MAIN_WINDOW_NAME)
			{
				// The corner test comes first, so a point in both bands gets the diagonal cursor.
				// Example: in a 400x300 window, (398,298) gives SizeNWSE, (398,100) gives SizeWE
				// and (100,298) gives SizeNS.
				if ((pt.Y > wnd.ActualHeight - _borderTHold) &&
					(pt.X > wnd.ActualWidth - _borderTHold))
				{
					wnd.Cursor = Cursors.SizeNWSE;
				}
				else if (pt.X > wnd.ActualWidth - _borderTHold)
				{
					wnd.Cursor = Cursors.SizeWE;
				}
				else if ((pt.Y > wnd.ActualHeight - _borderTHold) &&
						(pt.Y <= wnd.ActualHeight))
				{
					wnd.Cursor = Cursors.SizeNS;
				}
			}
			else
			{
				wnd.Cursor = _defCursor;
			}
		}

		protected void OnMouseUp(Object o, MouseButtonEventArgs e)
		{
			if (wnd.IsMouseCaptured)
			{
				wnd.ReleaseMouseCapture();
			}
		}

		protected void OnMouseMove(Object o, MouseEventArgs e)
		{
			Point pt = e.GetPosition(wnd);

			if (pt.X == 0 && pt.Y == 0)
			{
				return;		// spurious event, occurs on window resize
			}

			if (wnd.IsMouseCaptured)
			{
				// Delta since the last step. For example, width 400, last X 398 and current X 410
				// give dx 12 and a new Width of 412.
				double dx = pt.X - _lastPoint.X;
				double dy = pt.Y - _lastPoint.Y;
				if (wnd.Cursor == Cursors.SizeWE)
				{
					// A size that would go negative is refused, and this early return leaves
					// _lastPoint unchanged, so the next move measures from the older point.
					if ((wnd.ActualWidth + dx < 0) || (dx == 0))
					{
						return;
					}
					wnd.Width = wnd.ActualWidth + dx;

				}
				else if (wnd.Cursor == Cursors.SizeNS)
				{
					if ((wnd.ActualHeight + dy < 0) || (dy == 0))
					{
						return;
					}
					wnd.Height = wnd.ActualHeight + dy;
				}
				else if (wnd.Cursor == Cursors.SizeNWSE)
				{
					if ((wnd.ActualWidth + dx < 0) || (wnd.ActualHeight + dy < 0))
					{
						return;
					}
					// Like the single-edge cases, the corner adds the delta to ActualWidth and
					// ActualHeight, since Width and Height are NaN when the window sizes to content.
					wnd.Width = wnd.ActualWidth + dx;
					wnd.Height = wnd.ActualHeight + dy;
				}
				// Reached only after a resize step, so the next delta is measured from this move.
				_lastPoint = new Point(pt.X, pt.Y);
			}
			else
			{
				if (wnd.ResizeMode == ResizeMode.CanResize ||
					wnd.ResizeMode == ResizeMode.CanResizeWithGrip ||
					wnd.Name == MILEDEX3_MAIN_WINDOW_NAME)
				{
					// While not capturing, the cursor is recomputed on every move; back inside
					// both bands it returns to the arrow, which stops a later press from resizing.
					if ((pt.X < wnd.ActualWidth  - _borderTHold) &&
						(pt.Y < wnd.ActualHeight - _borderTHold))
					{
						wnd.Cursor = _defCursor;
					}
					else if ((pt.Y > wnd.ActualHeight - _borderTHold)
						&& (pt.X > wnd.ActualWidth - _borderTHold))
					{
						wnd.Cursor = Cursors.SizeNWSE;
					}
					else if (pt.X > wnd.ActualWidth - _borderTHold)
					{
						wnd.Cursor = Cursors.SizeWE;
					}
					else if ((pt.Y > wnd.ActualHeight - _borderTHold) &&
							(pt.Y <= wnd.ActualHeight))
					{
						wnd.Cursor = Cursors.SizeNS;
					}
				}
				else
				{
					wnd.Cursor = _defCursor;
				}
			}
		}

		protected void OnMouseLeave(Object o, MouseEventArgs e)
		{
			// Restores the arrow so that re-entering the window starts from the non-resizing
			// state.
			if (wnd.Cursor != _defCursor)
			{
				wnd.Cursor = _defCursor;
			}
		}


		protected void OnMouseDoubleClick(Object o, MouseEventArgs e)
		{
			// Two double clicking cases
			// a) Header region for some dialogs
			// b) MILEDEX3MainWindow's caption
			FrameworkElement sourceElt = e.OriginalSource as FrameworkElement;			
			if (sourceElt != null)
			{
				// A double click on a child of the DockPanel named captionPanel toggles maximize
				// only in resizing-enabled windows with the left button held. The element named
				// caption toggles it only in the main window.
				if (sourceElt.Parent is DockPanel)
				{
					if ((sourceElt.Parent as DockPanel).Name == "captionPanel")
					{
						if (e.LeftButton == MouseButtonState.Pressed &&
							(wnd.ResizeMode == ResizeMode.CanResize ||
							wnd.ResizeMode == ResizeMode.CanResizeWithGrip ||
							wnd.Name == MILEDEX3_MAIN_WINDOW_NAME))
						{
							if (wnd.WindowState == WindowState.Maximized)
							{
								wnd.WindowState = WindowState.Normal;
							}
							else
							{
								wnd.WindowState = WindowState.Maximized;
							}
						}
					}
				}
				else if ((sourceElt.Name == "caption") && wnd.Name == MILEDEX3_MAIN_WINDOW_NAME)
				{
					if (wnd.WindowState == WindowState.Maximized)
					{
						wnd.WindowState = WindowState.Normal;
					}
					else
					{
						wnd.WindowState = WindowState.Maximized;
					}
				}
			}
		}

		void OnCloseWindow(object sender, RoutedEventArgs e)
		{
			bool bResumeClosing = true;
			
			if (CallBack != null)
			{
				CallBack.OnCloseWindow(ref bResumeClosing);
			}
			
			if (bResumeClosing)
			{
				wnd.Close();
			}
		}

		void OnHelpWindow(object sender, RoutedEventArgs e)
		{
			// Raises the standard Help command with the window as target, so a Help binding on the
			// window or its ancestors handles it.
			ApplicationCommands.Help.Execute(null, wnd);
		}

		void OnMinimizeWindow(object sender, RoutedEventArgs e)
		{
		    wnd.WindowState = WindowState.Minimized;
		}
	
		void OnMinimizeToTrayWindow(object sender, RoutedEventArgs e)
		{
			// Hides the window rather than minimizing it, so it stays open and keeps its window
			// state.
			wnd.Visibility = System.Windows.Visibility.Hidden;
		}

		protected void OnMaximizeWindow(object sender, RoutedEventArgs e)
		{
			wnd.WindowState = WindowState.Maximized;
		}

		protected void OnRestoreWindow(object sender, RoutedEventArgs e)
		{
			wnd.WindowState = WindowState.Normal;
		}
	}
}
