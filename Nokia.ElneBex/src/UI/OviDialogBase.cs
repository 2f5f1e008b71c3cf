/*
 * A base WPF window for dialogs that attaches itself to the application's main window once that
 * window has loaded, routes the close and context-help commands, and adds dragging, edge resizing
 * and caption buttons. Intro storyboards play on first activation only. Closing takes two passes:
 * the first Close is cancelled while the outro storyboards run, a counter tracks how many are
 * still running, and the last one to finish calls Close again, which then goes through. Resizing
 * is driven by the cursor: hovering near the right or bottom edge picks a resize cursor, a press
 * captures the mouse, and each move adds its delta to Width and/or Height.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading;
using System.ComponentModel;
using Nokia.NNGuiDefLib;

namespace Nokia.ElneBex.UI
{
    /// <summary>
    /// Base class for all dialogs.
    /// </summary>
    public class OviDialogBase : Window
    {
        /// <summary>
        /// As dependency properties, these storyboards can be set through styles or XAML; the
        /// intros are read at the first activation and the outros at the first close attempt.
        /// </summary>
        static protected readonly DependencyProperty WindowIntroAnimationProperty = DependencyProperty.Register("WindowIntroAnimation", typeof(Storyboard), typeof(OviDialogBase));
        static protected readonly DependencyProperty WindowOutroAnimationProperty = DependencyProperty.Register("WindowOutroAnimation", typeof(Storyboard), typeof(OviDialogBase));
        static protected readonly DependencyProperty DialogIntroAnimationProperty = DependencyProperty.Register("DialogIntroAnimation", typeof(Storyboard), typeof(OviDialogBase));
        static protected readonly DependencyProperty DialogOutroAnimationProperty = DependencyProperty.Register("DialogOutroAnimation", typeof(Storyboard), typeof(OviDialogBase));

        private const string HELP_FOLDER = "Help";
        private const string HELP_FILE_PREFIX = "Nokia_Nseries_Help_";

        protected OviDialogBase()
        {
            // The resize code treats this starting cursor as meaning "not over a resize edge", and
            // restores it when the mouse leaves.
            _defCursor = Cursor;

            LocalizationHandler.LoadLanguage(Thread.CurrentThread);

            // register close command
            CommandBindings.Add(new CommandBinding(Commands.DialogWindowCloseCommand, HandleCloseCommand));

            //add help for contexhelp
            CommandBindings.Add(new CommandBinding(Commands.ContextHelpCommand,this.ContextHelp_Command));

            // To abstract dragging capability
            this.MouseDown += OnMouseDown;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Owner is set only if the main window has already loaded; otherwise it stays null,
            // and Host falls back to the main window for the window animations.
            var parent = Application.Current.MainWindow;

            // If main is specified, probably we want to set its value here.
            // However, due to a bug in MS.NET Framework (it's still there until now)
            // Once the main window is set, you cannot click on it. When user
            // attempts to click on it, it will be brought forward all the time.
            if (parent.IsLoaded)
            {
                Owner = parent;
            }
        }

        /// <summary>
        /// DragMove is only valid while the left button is held, so other buttons are ignored here.
        /// </summary>
        void OnMouseDown(object sender, MouseButtonEventArgs args)
        {
            if (args.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Marking the command handled stops it routing further; Close still passes through
        /// OnClosing, so the outro animations run.
        /// </summary>
        protected virtual void HandleCloseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            Close();
        }

        /// <summary>
        /// Context help command action - sumodule dialog normally not override this.
        /// </summary>
        protected virtual void ContextHelp_Command(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Storyboard of animation object which should be played when application window becomes active.
        /// </summary>
        public Storyboard WindowIntroAnimation
        {
            get { return (Storyboard)GetValue(WindowIntroAnimationProperty); }
            set { SetValue(WindowIntroAnimationProperty, value); }
        }

        /// <summary>
        /// Storyboard of animation object which should be played when application window loses activation.
        /// </summary>
        public Storyboard WindowOutroAnimation
        {
            get { return (Storyboard)GetValue(WindowOutroAnimationProperty); }
            set { SetValue(WindowOutroAnimationProperty, value); }
        }

        /// <summary>
        /// Storyboard of animation object which should be played when dialog becomes active.
        /// </summary>
        public Storyboard DialogIntroAnimation
        {
            get { return (Storyboard)GetValue(DialogIntroAnimationProperty); }
            set { SetValue(DialogIntroAnimationProperty, value); }
        }

        /// <summary>
        /// Storyboard of animation object which should be played when dialog loses activation.
        /// </summary>
        public Storyboard DialogOutroAnimation
        {
            get { return (Storyboard)GetValue(DialogOutroAnimationProperty); }
            set { SetValue(DialogOutroAnimationProperty, value); }
        }

        /// <summary>
        /// hasBeenActivated limits the intros to the first activation, hasBeenClosed marks that the
        /// first close attempt was already cancelled, and storyboardWaitCount holds the number of
        /// outro storyboards still running.
        /// </summary>
        bool hasBeenActivated;
        bool hasBeenClosed;
        int storyboardWaitCount;

        /// <summary>
        /// OnActivated fires every time the window regains focus, so the flag keeps the intros from
        /// replaying. The window intro targets Host and the dialog intro targets this dialog.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (!hasBeenActivated)
            {
                hasBeenActivated = true;

                // Invoke window's intro. animation (if any)
                if (WindowIntroAnimation != null)
                {
                    WindowIntroAnimation.Begin(Host);
                }

                // Invoke dialog's intro. animation (if any)
                if (DialogIntroAnimation != null)
                {
                    DialogIntroAnimation?.Begin(this);
                }
            }
        }

        /// <summary>
        /// Host is the owner when one is set, otherwise the application's main window.
        /// </summary>
        Window Host
        {
            get
            {
                if (Owner != null)
                {
                    return Owner;
                }
                return Application.Current.MainWindow;
            }
        }



        /// <summary>
        /// This holds the DialogResult seen on the first close attempt, so the final pass can put
        /// it back.
        /// </summary>
        Nullable<bool> dialogResBeforeClose = null;

        /// <summary>
        /// Example with both outros set: the count becomes 2 and the close is cancelled; the first
        /// completion brings it to 1, and the second brings it to 0 and calls Close. OnClosing then
        /// skips this block, Cancel stays false, DialogResult is restored and the window closes.
        /// With no outros, the count stays 0 and the close goes through in the same pass.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!hasBeenClosed)
            {
                dialogResBeforeClose = DialogResult;

                e.Cancel = true;
                hasBeenClosed = true;

                var winOutro = WindowOutroAnimation;
                if (winOutro != null)
                {
                    // The handler is attached before Begin so that completion is not missed. The
                    // count rises only for storyboards that actually started.
                    winOutro.Completed += HandleWindowCloseAnimationCompleted;
                    winOutro.Begin(Host);

                    storyboardWaitCount++;
                }

                var dlgOutro = DialogOutroAnimation;
                if (dlgOutro != null)
                {
                    dlgOutro.Completed += HandleDialogCloseAnimationCompleted;
                    dlgOutro.Begin(this);

                    storyboardWaitCount++;
                }

                // Cancel is cleared only when nothing was started; otherwise the completion
                // handlers finish the close.
                if (storyboardWaitCount == 0)
                {
                    // No intro/outro animation is set. Let outro animation counter = 0;
                    e.Cancel = false;
                }
            }

            // Restore DialogResult. For WPF framework(?) bug.
            if (!e.Cancel && dialogResBeforeClose.HasValue)
            {
                DialogResult = dialogResBeforeClose;
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// The handler detaches itself so the same storyboard does not fire it again later. Only
        /// the storyboard that brings the count to zero calls Close, and because hasBeenClosed is
        /// already true, that call goes through.
        /// </summary>
        void HandleWindowCloseAnimationCompleted(object sender, EventArgs e)
        {
            WindowOutroAnimation.Completed -= HandleWindowCloseAnimationCompleted;

            storyboardWaitCount--;
            if (storyboardWaitCount == 0)
            {
                Close();
            }
        }

        /// <summary>
        /// This mirrors the window outro handler for the dialog's own storyboard; both share the
        /// one counter.
        /// </summary>
        void HandleDialogCloseAnimationCompleted(object sender, EventArgs e)
        {
            DialogOutroAnimation.Completed -= HandleDialogCloseAnimationCompleted; ;

            storyboardWaitCount--;
            if (storyboardWaitCount == 0)
            {
                Close();
            }
        }



        /// <summary>
        /// Registered without metadata, so the value is 0 until it is set.
        /// </summary>
        public static readonly DependencyProperty ContextHelpIDProperty =
            DependencyProperty.Register("ContextHelpID", typeof(int), typeof(OviDialogBase));

        public int ContextHelpID
        {
            get { return (int)GetValue(ContextHelpIDProperty); }
            set { SetValue(ContextHelpIDProperty, value); }
        }


        /// <summary>
        /// _borderTHold is the width of the right and bottom strips that act as resize handles.
        /// _lastPoint is the previous mouse position, which resize deltas are measured from.
        /// </summary>
        const int _borderTHold = 5;
        Cursor _defCursor;
        Point _lastPoint;

        /// <summary>
        /// The branch depends on the Name of the clicked element. "closeButton" shuts down the
        /// whole application, not just this dialog. Any other element starts a resize only if the
        /// cursor already shows a resize shape.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                if (element.Name == "closeButton")
                {
                    Application.Current.Shutdown();
                }
                else if (element.Name == "minimizeButton")
                {
                    this.WindowState = WindowState.Minimized;
                }
                else if (element.Name == "maximizeButton")
                {
                    this.WindowState = WindowState.Maximized;
                }
                else if (element.Name == "caption")
                {
                    base.OnMouseLeftButtonDown(e);
                    WindowHelpers.TryDragMove(this);
                    return;
                }
                else
                {
                    base.OnMouseLeftButtonDown(e);
                    // A default cursor means the press was not on a resize edge, so the mouse is
                    // not captured.
                    if (this.Cursor == _defCursor)
                        return;

                    _lastPoint = e.GetPosition(this);
                    // The capture keeps move events coming while the pointer is dragged outside
                    // the window during a resize; OnMouseUp releases it.
                    CaptureMouse();
                }
            }

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Example: with ActualWidth 400 and ActualHeight 300, entering at (397, 298) gives
        /// SizeNWSE, (397, 100) gives SizeWE, and (100, 298) gives SizeNS.
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (this.ResizeMode == ResizeMode.NoResize)
                return;

            var point = e.GetPosition(this);

            if (point.Y > this.ActualHeight - _borderTHold && point.X > this.ActualWidth - _borderTHold)
            {
                this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
            }
            else if (point.X > this.ActualWidth - _borderTHold)
            {
                this.Cursor = System.Windows.Input.Cursors.SizeWE;
            }
            else if (point.Y > this.ActualHeight - _borderTHold)
            {
                this.Cursor = System.Windows.Input.Cursors.SizeNS;
            }
        }

        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (IsMouseCaptured)
                ReleaseMouseCapture();
        }

        /// <summary>
        /// While captured, the cursor shape decides which dimension changes. Example: with SizeWE,
        /// _lastPoint (398, 150) and point (410, 152), Width grows by 12 and Height is unchanged. A
        /// move that would make a size negative returns early and leaves _lastPoint as it was.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (this.ResizeMode == ResizeMode.NoResize)
                return;

            var point = e.GetPosition(this);
            if (IsMouseCaptured)
            {
                double deltaWidth = point.X - _lastPoint.X;
                double deltaHeight = point.Y - _lastPoint.Y;

                if (this.Cursor == System.Windows.Input.Cursors.SizeWE)
                {
                    if (this.Width + deltaWidth < 0)
                        return;
                    this.Width += deltaWidth;
                }
                else if (this.Cursor == System.Windows.Input.Cursors.SizeNS)
                {
                    if (this.Height + deltaHeight < 0)
                        return;
                    this.Height += deltaHeight;
                }
                else if (this.Cursor == System.Windows.Input.Cursors.SizeNWSE)
                {
                    if (this.Width + deltaWidth < 0 || this.Height + deltaHeight < 0)
                        return;
                    this.Width += deltaWidth; this.Height += deltaHeight;
                }

                // Moving the reference point makes each delta relative to the previous move, not
                // to where the press happened.
                _lastPoint = point;
            }
            else
            {
                // With no capture, only the cursor shape is updated. A point exactly on a
                // threshold, such as X equal to ActualWidth minus 5, matches no branch and keeps
                // the current cursor.
                if (point.X < this.ActualWidth - _borderTHold && point.Y < this.ActualHeight - _borderTHold)
                {
                    this.Cursor = _defCursor;
                }

                else if (point.Y > this.ActualHeight - _borderTHold && point.X > this.ActualWidth - _borderTHold)
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                }

                else if (point.X > this.ActualWidth - _borderTHold)
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                }

                else if (point.Y > this.ActualHeight - _borderTHold)
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                }
            }
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Restoring the default cursor means a later press away from the edges does not start
            // a resize.
            if (this.Cursor != _defCursor)
            {
                this.Cursor = _defCursor;
            }
        }

        protected override void OnMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            // Only a double-click on an element whose direct parent is a DockPanel named
            // "captionPanel" toggles between Maximized and Normal, and only when the window can be
            // resized.
            if (element != null && element.Parent is System.Windows.Controls.DockPanel && this.ResizeMode != ResizeMode.NoResize)
            {
                var panel = element.Parent as System.Windows.Controls.DockPanel;
                if (panel.Name == "captionPanel")
                {
                    if (WindowState == System.Windows.WindowState.Maximized)
                        WindowState = System.Windows.WindowState.Normal;
                    else
                        WindowState = System.Windows.WindowState.Maximized;
                }
            }
            base.OnMouseDoubleClick(e);
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Escape goes through Close, so the outro animations still play before the window
            // closes.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

    }
}
