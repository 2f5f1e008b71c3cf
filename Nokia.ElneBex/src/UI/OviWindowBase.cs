/*
 * Gives WPF windows a self-drawn frame with caption commands for close, minimize, maximize,
 * restore and context help. Any edge or corner can be dragged to resize, and maximize fills the
 * monitor's working area instead of using the built-in state. Mouse enter and move hit-test the
 * pointer against a border a few units wide and set a matching resize cursor. A left press while
 * such a cursor shows snapshots the bounds and the screen cursor position and captures the mouse;
 * later moves rebuild the bounds from the offset to that snapshot until release. CustomWindowState
 * records the custom maximize and switches border handling off while it is Maximized, and optional
 * storyboards play on activation and deactivation.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using Nokia.NNGuiDefLib;
using System.Windows.Interop;
using System.Threading;


namespace Nokia.ElneBex.UI
{
    /// <summary>
    /// Base window with caption commands, border resizing, custom maximize/restore and activation animations.
    /// </summary>
    public class OviWindowBase : Window
    {
        /// <summary>
        /// Tracks the custom maximize separately from Window.WindowState, which Maximize and
        /// MinimizeWindow leave untouched; defaults to Normal.
        /// </summary>
        public static readonly DependencyProperty CustomWindowStateProperty = DependencyProperty.Register(
            "CustomWindowState", typeof(WindowState), typeof(OviWindowBase),new
            PropertyMetadata(WindowState.Normal, OnWindowStateChange));

        #region WindowActivateDeactivateAnimations

        public static readonly DependencyProperty WindowActivateAnimationProperty = DependencyProperty.Register(
            "WindowActivateAnimation", typeof(System.Windows.Media.Animation.Storyboard), typeof(OviWindowBase));

        public static readonly DependencyProperty WindowDeactivateAnimationProperty = DependencyProperty.Register(
            "WindowDeactivateAnimation", typeof(System.Windows.Media.Animation.Storyboard), typeof(OviWindowBase));
    #endregion

        /// <summary>
        /// Cursor shown when the pointer is away from the border or the window is maximized;
        /// SetCursorState and OnMouseLeave fall back to it.
        /// </summary>
        public Cursor DefaultCursor
        {
            get { return _defaultCursor;}
            set { _defaultCursor = value; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public OviWindowBase()
        {
            // Language resources are loaded for the creating thread before any handlers or command
            // bindings are set up.
            LocalizationHandler.LoadLanguage(Thread.CurrentThread);
            this.MouseEnter += OnMouseEnter;
            this.MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.MouseLeftButtonUp += OnMouseUp;
            this.MouseMove += OnMouseMove;
            this.MouseLeave += OnMouseLeave;
            this.MouseDoubleClick += OnMouseDoubleClick;

            //Commands for Window Caption

            CommandBindings.Add(new CommandBinding(Commands.WindowCaptionCloseCommand,
                            OnCloseWindow));

            CommandBindings.Add(new CommandBinding(Commands.WindowCaptionMinimizeCommand,
                            OnMinimizeWindow));

            CommandBindings.Add(new CommandBinding(Commands.WindowCaptionMaximizeCommand,
                            OnMaximizeWindow));

            CommandBindings.Add(new CommandBinding(Commands.WindowCaptionRestoreCommand,
                            OnRestoreWindow));

            // Routed to the virtual ContextHelp_Command, which does nothing here so that derived
            // windows can supply help.
            CommandBindings.Add(new CommandBinding(Commands.ContextHelpCommand,
                            ContextHelp_Command));
        }

        /// <summary>
        /// Gets or Sets custom window state of the application
        /// </summary>
        public WindowState CustomWindowState
        {
            get { return (WindowState)this.GetValue(CustomWindowStateProperty); }
            set { this.SetValue(CustomWindowStateProperty, value); }
        }

        #region IResizeableWindow Members
        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
         int X, int Y, int cx, int cy, uint uFlags);
        /// <summary>
        /// Distance from the left, right and bottom edges within which a window-relative point
        /// counts as on the border; the top edge uses its own value below.
        /// </summary>
        private const int _borderTHold = 4; // border treshold for mousecursor
        private const int _borderTHoldTop = 4;

        private double originalWidth;
        private double originalHeight;
        private double originalTop;
        private double originalLeft;

        /// <summary>
        /// Edges being dragged, fixed by StartBorderMove at button-down and cleared on release;
        /// OnMouseMove resizes only along these.
        /// </summary>
        private bool bMovingLeft;
        private bool bMovingRight;
        private bool bMovingTop;
        private bool bMovingBottom;

        /// <summary>
        /// Window bounds at drag start; every move computes the new bounds from these rather than
        /// from the previous move.
        /// </summary>
        double fMoveOrigLeft;
        double fMoveOrigTop;
        double fMoveOrigWid;
        double fMoveOrigHei;

        /// <summary>
        /// ptOriginal is the screen position of the cursor at drag start; ptMoveHandledLast is the
        /// last screen position applied and is used to skip repeated events at the same spot.
        /// </summary>
        System.Windows.Point ptOriginal = new System.Windows.Point();
        System.Windows.Point ptMoveHandledLast = new System.Windows.Point(0.0, 0.0);
        Cursor _defaultCursor = Cursors.Arrow;
        /// <summary>
        /// Reads the cursor through Windows Forms in screen coordinates, which stay fixed while the
        /// window itself shifts during a left or top resize, unlike positions relative to the
        /// window.
        /// </summary>
        private System.Windows.Point GetCursorScreenPos()
        {
            System.Drawing.Point pt = System.Windows.Forms.Cursor.Position;
            return new System.Windows.Point(pt.X, pt.Y);
        }

        /// <summary>
        /// Does nothing while maximized. A press on the element named CaptionPanel drags the
        /// window. Otherwise a resize starts only if the cursor already shows a resize shape, which
        /// SetCursorState set on an earlier enter or move.
        /// </summary>
        protected void OnMouseLeftButtonDown(object o, System.Windows.Input.MouseEventArgs e)
        {
            if (this.CustomWindowState == WindowState.Maximized)
            {
                return;
            }

            System.Windows.Point pt = e.GetPosition(this);

            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            if (fe != null)
            {
                if (fe.Name == "CaptionPanel")
                {
                    WindowHelpers.TryDragMove(this);
                }
                else if (IsResizeCursor(this.Cursor))
                {
                    StartBorderMove(pt);
                    SetCursorState(pt);

                    // Reset so the first captured move is not mistaken for an already handled
                    // position.
                    ptMoveHandledLast.X = 0.0;
                    ptMoveHandledLast.Y = 0.0;

                    // Capture keeps move and button-up events arriving here when the pointer
                    // leaves the window during the drag.
                    this.CaptureMouse();
                }
            }
        }

        /// <summary>
        /// Also accepts SizeAll, though SetCursorState never sets it.
        /// </summary>
        private bool IsResizeCursor(Cursor cursor)
        {
            if (cursor == Cursors.SizeAll || cursor == Cursors.SizeNESW || cursor == Cursors.SizeNS
                || cursor == Cursors.SizeNWSE || cursor == Cursors.SizeWE)
                return true;

            return false;

        }

        /// <summary>
        /// Sets the border cursor on entry, so a press without any prior move can still start a
        /// resize.
        /// </summary>
        protected void OnMouseEnter(object o, System.Windows.Input.MouseEventArgs e)
        {
            if (this.CustomWindowState == WindowState.Maximized)
            {
                return;
            }

            Point pt = e.GetPosition(this);
            SetCursorState(pt);
        }

        /// <summary>
        /// Reports which edges the window-relative point lies within, and corners set two flags;
        /// for a width of 800 and a threshold of 4, X = 798 exceeds 796 and sets bRight. When
        /// maximized it clears all flags and returns false, which callers treat as no border at
        /// all.
        /// </summary>
        private bool DoBorderHittest(System.Windows.Point pt, out bool bLeft, out bool bRight,
             out bool bTop, out bool bBottom)
        {

            if (this.CustomWindowState == WindowState.Maximized)
            {
                bLeft = bRight = bTop = bBottom = false;
                return false;
            }
            else
            {
                bLeft = (pt.X < _borderTHold);
                bRight = (pt.X > this.ActualWidth - _borderTHold);
                bTop = (pt.Y < _borderTHoldTop);
                bBottom = (pt.Y > this.ActualHeight - _borderTHold);
                return true;
            }

        }

        /// <summary>
        /// With Width or Height unset (NaN) the comparison is false, so b is returned and
        /// StartBorderMove falls back to MinWidth or MinHeight.
        /// </summary>
        private double DMax(double a, double b)
        {
            if (a > b)
                return a;
            return b;
        }


        /// <summary>
        /// When the hit test fails, the flags stay false and the snapshot fields keep their earlier
        /// values.
        /// </summary>
        private void StartBorderMove(System.Windows.Point pt)
        {
            if (!DoBorderHittest(pt, out bMovingLeft, out bMovingRight, out bMovingTop, out bMovingBottom))
                return;


            fMoveOrigLeft = this.Left;
            fMoveOrigTop = this.Top;
            fMoveOrigWid = DMax(this.Width, this.MinWidth);
            fMoveOrigHei = DMax(this.Height, this.MinHeight);

            ptOriginal = GetCursorScreenPos();
        }

        /// <summary>
        /// Picks the cursor from the hit test. Top-left and bottom-right corners get SizeNWSE,
        /// top-right and bottom-left get SizeNESW, top or bottom alone gets SizeNS, left or right
        /// alone gets SizeWE, and the interior gets the default cursor. A point at (2, 2) sets
        /// bLeft and bTop and so gives SizeNWSE.
        /// </summary>
        private void SetCursorState(System.Windows.Point pt)
        {
            bool bLeft, bRight, bTop, bBottom;

            if (!DoBorderHittest(pt, out bLeft, out bRight, out bTop, out bBottom))
            {
                this.Cursor = this.DefaultCursor;
                return;
            }

            Cursor curs = this.DefaultCursor;
            if (bTop || bBottom)
            {
                if (bLeft || bRight)
                {
                    curs = ((bBottom && bLeft) || (bRight && bTop)) ?
                        Cursors.SizeNESW : Cursors.SizeNWSE;
                }
                else
                {
                    curs = Cursors.SizeNS;
                }
            }
            else if (bLeft || bRight)
            {
                curs = Cursors.SizeWE;
            }

            this.Cursor = curs;
        }

        /// <summary>
        /// Ends a resize only while this window holds the capture taken in OnMouseLeftButtonDown.
        /// </summary>
        protected void OnMouseUp(object o, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                bMovingLeft = bMovingRight = bMovingTop = bMovingBottom = false;
                this.ReleaseMouseCapture();
            }
        }

        protected void OnMouseMove(object o, System.Windows.Input.MouseEventArgs e)
        {
            Point pt = e.GetPosition(this); // the window-based point mouse position
            Point ptScreen = GetCursorScreenPos();

            // Test for hiding behind windows cycle

            if (ptScreen.X == 0.0 && ptScreen.Y == 0.0)
                return;

            if (this.IsMouseCaptured)
            {
                // A repeated event at the same screen point would recompute identical bounds, so
                // it is dropped.
                if (ptMoveHandledLast == ptScreen)
                {
                    return;
                }

                // Offset is measured from the drag start, not from the last event, so no error
                // builds up across moves.
                Vector offset = ptScreen - ptOriginal;

                double? newLeft = null;
                double? newTop = null;
                double? newWid = null;
                double? newHei = null;

                // Right and bottom drags change only the size; a result of zero or less is ignored
                // and the previous value stays.
                if (bMovingRight)
                {
                    double newWidth = fMoveOrigWid + offset.X;
                    if (newWidth > 0.0)
                        newWid = newWidth;
                }

                if (bMovingBottom)
                {
                    double newHeight = fMoveOrigHei + offset.Y;
                    if (newHeight > 0.0)
                    {
                        newHei = newHeight;
                    }
                }

                // Left and top drags also move the origin so that the opposite edge stays put.
                // With fMoveOrigLeft 100, fMoveOrigWid 400, MinWidth 300 and offset.X 150, the
                // width 250 is below the minimum. Width therefore becomes 300 and Left becomes 100
                // + 400 - 300 = 200, keeping the right edge at 500.
                if (bMovingLeft)
                {
                    double newWidth = fMoveOrigWid - offset.X;
                    if (newWidth > 0.0)
                    {
                        if (newWidth > this.MinWidth)
                        {
                            newWid = newWidth;
                            newLeft = fMoveOrigLeft + offset.X;
                        }
                        else
                        {
                            newWid = this.MinWidth;
                            newLeft = fMoveOrigLeft + fMoveOrigWid - this.MinWidth;
                        }
                    }

                }

                // Same clamping for the top edge against MinHeight, which keeps the bottom edge
                // fixed.
                if (bMovingTop)
                {
                    double newHeight = fMoveOrigHei - offset.Y;
                    if (newHeight > 0.0)
                    {
                        if (newHeight > this.MinHeight)
                        {
                            newHei = newHeight;
                            newTop = fMoveOrigTop + offset.Y;
                        }
                        else
                        {
                            newHei = this.MinHeight;
                            newTop = fMoveOrigTop + fMoveOrigHei - this.MinHeight;
                        }
                    }
                }

                if (newWid.HasValue)
                    this.Width = newWid.Value;
                if (newHei.HasValue)
                    this.Height = newHei.Value;

                if (newLeft.HasValue)
                    this.Left = newLeft.Value;
                if (newTop.HasValue)
                    this.Top = newTop.Value;

                ptMoveHandledLast = ptScreen;
            }
            else
            {
                // Without capture, a move only updates the cursor shape.
                SetCursorState(pt);

            }
        }


        /// <summary>
        /// Restores the default cursor so a resize shape does not linger after the pointer leaves.
        /// </summary>
        protected void OnMouseLeave(object o, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != _defaultCursor)
            {
                this.Cursor = _defaultCursor;
            }

        }

        /// <summary>
        /// A left double-click on the Grid named CaptionPanel toggles the state: from maximized it
        /// puts back the saved bounds, otherwise it maximizes.
        /// </summary>
        protected void OnMouseDoubleClick(object o, System.Windows.Input.MouseEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            if (fe is Grid)
            {
                if (fe.Name == "CaptionPanel" && e.LeftButton == MouseButtonState.Pressed)
                {
                    if (this.CustomWindowState == WindowState.Maximized)
                    {
                        this.MinimizeWindow();
                    }
                    else
                    {
                        this.Maximize();
                    }
                }
            }

        }
        #endregion

        #region Handling Commands bindings for window caption
        private void OnCloseWindow(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Empty handler for the help command; derived windows override it.
        /// </summary>
        protected virtual void ContextHelp_Command(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Uses the built-in window state, unlike maximize and restore.
        /// </summary>
        private void OnMinimizeWindow(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        protected void OnMaximizeWindow(object sender, RoutedEventArgs e)
        {
            this.Maximize();
        }

        /// <summary>
        /// Maximizes the window according to the desktop size
        /// </summary>
        protected void Maximize()
        {
            // Saves the current bounds for MinimizeWindow before they are overwritten.
            this.originalWidth = this.ActualWidth;
            this.originalHeight = this.ActualHeight;
            this.originalTop = this.Top;
            this.originalLeft = this.Left;

            // The working area comes from the monitor containing the window's top-left corner,
            // truncated to whole numbers; it leaves out areas such as the taskbar.
            System.Drawing.Point point = new System.Drawing.Point((int)this.Left, (int)this.Top);

            this.Width = System.Windows.Forms.Screen.GetWorkingArea(point).Width;
            this.Height = System.Windows.Forms.Screen.GetWorkingArea(point).Height;

            this.Top = System.Windows.Forms.Screen.GetWorkingArea(point).Top;
            this.Left = System.Windows.Forms.Screen.GetWorkingArea(point).Left;

            // Setting Maximized turns off border hit testing and resize presses until the window
            // is restored.
            this.CustomWindowState = WindowState.Maximized;
        }

        protected void OnRestoreWindow(object sender, RoutedEventArgs e)
        {
            this.MinimizeWindow();
        }

        /// <summary>
        /// Restores the window to its size and position before maximizing
        /// </summary>
        private void MinimizeWindow()
        {
            // Puts back the bounds saved by the last Maximize, so it relies on Maximize having run
            // first.
            this.Width = this.originalWidth;
            this.Height = this.originalHeight;
            this.Top = this.originalTop;
            this.Left = this.originalLeft;

            this.CustomWindowState = WindowState.Normal;
        }
        #endregion

        protected static void OnWindowStateChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        #region WindowActivateDeactivateAnimations


        /// <summary>
        /// WindowActivateAnimation can be set to animate always when the window is activated.
        /// </summary>
        public System.Windows.Media.Animation.Storyboard WindowActivateAnimation
        {
            get { return (System.Windows.Media.Animation.Storyboard)this.GetValue(OviWindowBase.WindowActivateAnimationProperty); }
            set { this.SetValue(OviWindowBase.WindowActivateAnimationProperty, value); }
        }

        /// <summary>
        /// WindowDeactivateAnimation can be set to animate always when the window is deactivated.
        /// </summary>
        public System.Windows.Media.Animation.Storyboard WindowDeactivateAnimation
        {
            get { return (System.Windows.Media.Animation.Storyboard)this.GetValue(OviWindowBase.WindowDeactivateAnimationProperty); }
            set { this.SetValue(OviWindowBase.WindowDeactivateAnimationProperty, value); }
        }

        /// <summary>
        /// Begins the storyboard with this window as its scope each time the window is activated;
        /// nothing plays if none is set.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (this.WindowActivateAnimation != null)
                this.WindowActivateAnimation.Begin(this);

        }

        /// <summary>
        /// Same for deactivation, using WindowDeactivateAnimation.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            if (this.WindowDeactivateAnimation != null)
                this.WindowDeactivateAnimation.Begin(this);
        }

        #endregion
    }
}
