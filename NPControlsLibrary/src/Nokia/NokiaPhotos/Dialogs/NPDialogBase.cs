/*
 * Builds the common behaviour of a WPF dialog on top of NDialog, with custom window chrome and
 * animated open and close. The constructor sets flow direction from the thread culture, binds
 * OkCommand to closing and attaches the dialog to the main window when it can. On Loaded a help
 * button is inserted into the template's "captionPanel", and each activation shows or hides it
 * depending on whether a Help command binding exists. Closing is two-pass: the first OnClosing
 * cancels, starts the outro storyboards and counts them, and their completion handlers call Close
 * again once the count returns to zero. Mouse overrides provide caption dragging, named-button
 * actions and resizing from the right and bottom edges.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shell;
using System.ComponentModel;
using Nokia.NokiaPhotos.NPResources;
using Nokia.PCFramework.UI.Windows;
using System.Diagnostics;

namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// The base class used to create new Nokia Photos dialog windows
    /// </summary>

    public abstract class NPDialogBase : NDialog
    {        
        /// <summary>
        /// Storyboard begun against Host on the first activation. None of the four animation
        /// properties has a default value, so each stays null, and is skipped, until it is set in
        /// XAML or code.
        /// </summary>
        public static readonly DependencyProperty WindowIntroAnimationProperty =
            DependencyProperty.Register("WindowIntroAnimation", typeof(Storyboard), typeof(NPDialogBase));

        /// <summary>
        /// Storyboard begun against Host on the first close. Its Completed event feeds the wait
        /// count that finishes the close.
        /// </summary>
        public static readonly DependencyProperty WindowOutroAnimationProperty =
            DependencyProperty.Register("WindowOutroAnimation", typeof(Storyboard), typeof(NPDialogBase));

        /// <summary>
        /// Storyboard begun on this dialog itself on the first activation.
        /// </summary>
        public static readonly DependencyProperty DialogIntroAnimationProperty =
            DependencyProperty.Register("DialogIntroAnimation", typeof(Storyboard), typeof(NPDialogBase));

        /// <summary>
        /// Storyboard begun on this dialog on the first close and counted like the window outro.
        /// </summary>
        public static readonly DependencyProperty DialogOutroAnimationProperty =
            DependencyProperty.Register("DialogOutroAnimation", typeof(Storyboard), typeof(NPDialogBase));
        /// <summary>
        /// The constructor binds this command to HandleCloseCommand, so executing it from inside
        /// the dialog closes it. It leaves NPDialogResult unchanged.
        /// </summary>
        public static readonly RoutedCommand OkCommand = new RoutedCommand();

        /// <summary>
        /// Width, in device-independent pixels, of the strips along the right and bottom edges
        /// where the cursor becomes a resize shape. For example, with ActualWidth 400, an X above
        /// 395 counts as the right edge.
        /// </summary>
        private const int _borderTHold = 5;

        public NPDialogBase()
        {
            // Captured before any resize cursor is set. The mouse handlers compare Cursor with
            // this value to decide whether a press starts a resize, and they restore it when the
            // mouse leaves.
            _defCursor = Cursor;

            // Uses the thread's current culture at construction time. Right-to-left cultures
            // mirror the whole dialog layout.
            if (System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
            }
            this.ShowInTaskbar = false;

            this.CommandBindings.Add(new CommandBinding(OkCommand, (HandleCloseCommand)));
            // Owner is set only when a main window exists and is initialized. Otherwise the dialog
            // centres on the screen, and Host falls back to Application.Current.MainWindow when an
            // animation runs.
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsInitialized)
            {
                this.Owner = Application.Current.MainWindow;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            //attach this event handler to add the help button to the caption panel 
            this.Loaded += new RoutedEventHandler(NPDialogBase_Loaded);
        }


        /// <summary>
        /// Ensures the intro animations run only on the first activation, not each time focus
        /// returns to the dialog.
        /// </summary>
        private bool hasBeenActivated;
        /// <summary>
        /// Set by the first OnClosing, so the later Close call from a completion handler goes
        /// through without being cancelled again.
        /// </summary>
        private bool hasBeenClosed;
        /// <summary>
        /// Read by OnKeyDown. It defaults to true, so Escape closes the dialog.
        /// </summary>
        private bool cancelWithEsc = true;
        /// <summary>
        /// Number of outro storyboards still running. The close completes when it drops back to
        /// zero.
        /// </summary>
        private int storyboardWaitCount;
        /// <summary>
        /// Starts at the enum default (None), so NPShowDialog returns false unless NPDialogResult
        /// is set to OK or Yes before the dialog closes.
        /// </summary>
        private System.Windows.Forms.DialogResult npDialogResult;
        private Cursor _defCursor;
        /// <summary>
        /// Mouse position, relative to this window, at the previous step of a resize drag. Each
        /// move applies the difference from it and then replaces it.
        /// </summary>
        private Point _lastPoint;

        /// <summary>
        /// Writes an event log entry prefixed with the window title. Any exception from building or
        /// writing the entry is swallowed, so logging cannot interrupt the UI.
        /// </summary>
        private void LogMessageImpl(string strMessage, EventLogEntryType eType)
        {
            try
            {
                Nokia.NokiaPhotos.ClassLibrary.NPEventLogger log = new Nokia.NokiaPhotos.ClassLibrary.NPEventLogger(NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"),
                    this.Title + " : " + strMessage, eType);
                log.WriteLogEntry();
            }
            catch (Exception)
            {
                //do nothing
            }
        }

        private void LogWarningMessage(string strMessage)
        {
            LogMessageImpl(strMessage, EventLogEntryType.Warning);
        }

        private void LogInfoMessage(string strMessage)
        {
            LogMessageImpl(strMessage, EventLogEntryType.Information);
        }

        void NPDialogBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Adds the help button at runtime, docked right, into the DockPanel named
            // "captionPanel" that the template supplies. Each failure along the way is logged as a
            // warning instead of thrown, and the dialog then has no help button.
            DockPanel dp = FindNextChildElement(typeof(DockPanel), this as DependencyObject, "captionPanel") as DockPanel;
            if (dp != null)
            {
                Button btnExit = new Button();
                if (btnExit != null)
                {
                    // The lookup searches the element and application resource trees. The as-cast
                    // gives null when the resource found is not a Style.
                    Style btnStyle = this.FindResource("DialogHelpButtonStyle") as Style;
                    if (btnStyle != null)
                    {
                        btnExit.Name = "helpButton";
                        
                        btnExit.Style = btnStyle;
                        // The button only raises ApplicationCommands.Help. What it does depends on
                        // a binding for that command, which SetHelpButtonVisibility checks.
                        btnExit.Command = ApplicationCommands.Help;
                        DockPanel.SetDock(btnExit, Dock.Right);
                        dp.Children.Add(btnExit);
                    }
                    else
                    {
                        LogWarningMessage("NPDialogBase_Loaded : 'FindResource(\"DialogHelpButtonStyle\")' returned null");
                    }
                }
                else
                {
                    LogWarningMessage("NPDialogBase_Loaded : 'new Button()' returned null");
                }
            }
            else
            {
                LogWarningMessage("NPDialogBase_Loaded : 'FindNextChildElement(typeof(DockPanel), this as DependencyObject, \"captionPanel\")' returned null");
            }
        }

        /// <summary>
        /// Shows the help button only when a binding exists for ApplicationCommands.Help.
        /// Otherwise it hides it, keeping its layout space.
        /// </summary>
        private void SetHelpButtonVisibility()
        {
            // Called from OnActivated, so visibility is re-evaluated on every activation and picks
            // up bindings added after Loaded. Only this window's own CommandBindings are scanned.
            Button btn = FindNextChildElement(typeof(Button), this as DependencyObject, "helpButton") as Button;
            if (btn != null)
            {
                if (this.CommandBindings != null)
                {
                    foreach (CommandBinding cb in this.CommandBindings)
                    {
                        if (cb.Command != null && cb.Command is RoutedUICommand)
                        {
                            string strHelp = (cb.Command as RoutedUICommand).Text;
                            if (cb.Command == ApplicationCommands.Help)
                            {
                                btn.Visibility = Visibility.Visible;
                                return;
                            }
                        }
                    }
                    LogInfoMessage("SetHelpButtonVisibility : btn.Visibility = Visibility.Hidden");
                    // Hidden, rather than Collapsed, keeps the button's space in the caption
                    // panel.
                    btn.Visibility = Visibility.Hidden;
                }
                else
                {
                    LogWarningMessage("SetHelpButtonVisibility : this.CommandBindings = null");
                }
            }
            else
            {
                LogWarningMessage("SetHelpButtonVisibility : 'FindNextChildElement(typeof(Button), this as DependencyObject, \"helpButton\")' returned null");
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree below parent. A match needs the exact runtime type
        /// (a subclass does not match) and a Name equal to NameToFind, and the first hit is
        /// returned, or null if none is found. It only works once the template's visual tree
        /// exists, that is from Loaded onward.
        /// </summary>
        public static DependencyObject FindNextChildElement(System.Type typeToFind, DependencyObject parent, string NameToFind)
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject depend = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                System.Type t = depend.GetType();

                // When the type matches, a FrameworkElement has its Name compared and its children
                // searched on a mismatch. Any other DependencyObject is compared by ToString() and
                // its children are not searched. Elements of other types are always searched
                // recursively.
                if (t == typeToFind)
                {
                    if (depend is FrameworkElement)
                    {
                        if ((depend as FrameworkElement).Name == NameToFind)
                        {
                            return depend;
                        }
                        else
                        {
                            depend = FindNextChildElement(typeToFind, depend, NameToFind);
                            if (depend != null)
                            {
                                return depend;
                            }
                        }
                    }
                    else
                    {
                        if (depend.ToString() == NameToFind)
                        {
                            return depend;
                        }
                    }
                }
                else
                {
                    depend = FindNextChildElement(typeToFind, depend, NameToFind);
                    if (depend != null)
                    {
                        return depend;
                    }
                }
            }
            return null;
        }
        private void HandleCloseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Marking the command handled stops it from routing further up the tree.
            e.Handled = true;
            this.Close();
        }
        /// <summary>
        /// Blocks inside ShowDialog until the dialog closes. The result ignores the WPF
        /// DialogResult: OK or Yes in NPDialogResult gives true, and anything else, including the
        /// default None, gives false.
        /// </summary>
        public bool NPShowDialog()
        {
            base.ShowDialog();
            bool bRetVal = (this.npDialogResult == System.Windows.Forms.DialogResult.OK || 
                this.npDialogResult == System.Windows.Forms.DialogResult.Yes) ? true : false;
            return bRetVal;
        }
        public Storyboard WindowIntroAnimation
        {
            get { return (Storyboard)GetValue(WindowIntroAnimationProperty); }
            set { SetValue(WindowIntroAnimationProperty, value); }
        }

        public Storyboard WindowOutroAnimation
        {
            get { return (Storyboard)GetValue(WindowOutroAnimationProperty); }
            set { SetValue(WindowOutroAnimationProperty, value); }
        }

        public Storyboard DialogIntroAnimation
        {
            get { return (Storyboard)GetValue(DialogIntroAnimationProperty); }
            set { SetValue(DialogIntroAnimationProperty, value); }
        }

        public Storyboard DialogOutroAnimation
        {
            get { return (Storyboard)GetValue(DialogOutroAnimationProperty); }
            set { SetValue(DialogOutroAnimationProperty, value); }
        }

        /// <summary>
        /// When false, OnKeyDown ignores the Escape key.
        /// </summary>
        public bool CancelWithEsc
        {
            get
            {
                return cancelWithEsc;
            }

            set
            {
                cancelWithEsc = value;
            }
        }

        protected override void OnActivated(EventArgs e)
        {            
            // Runs before base and before the intro animations, so the help button state is
            // correct from the first activation on.
            SetHelpButtonVisibility(); 
            base.OnActivated(e);

            if (!hasBeenActivated)
            {
                hasBeenActivated = true;

                if (WindowIntroAnimation != null)
                {
                    WindowIntroAnimation.Begin(Host);
                }

                if (DialogIntroAnimation != null)
                {
                    DialogIntroAnimation.Begin(this);
                }
            }
        }

        /// <summary>
        /// Example with both outro storyboards set: the first pass cancels and the count reaches 2.
        /// The first completion lowers it to 1, and the second lowers it to 0 and calls Close.
        /// Because hasBeenClosed is now true, that second OnClosing leaves e.Cancel alone. With no
        /// storyboards the count stays 0, and the cancel is undone at once.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!hasBeenClosed)
            {
                e.Cancel = true;
                hasBeenClosed = true;

                Storyboard sb = WindowOutroAnimation;
                if (sb != null)
                {
                    Window host = Host;
                    sb.Completed += new EventHandler(HandleWindowCloseAnimationCompleted);
                    sb.Begin(host);
                    storyboardWaitCount++;
                }

                sb = DialogOutroAnimation;
                if (sb != null)
                {
                    sb.Completed += new EventHandler(HandleDialogCloseAnimationCompleted);
                    sb.Begin(this);
                    storyboardWaitCount++;
                }

                if (storyboardWaitCount == 0)
                {
                    e.Cancel = false;
                }
            }
            // Base runs on both passes. During the first pass with animations pending, subclasses
            // already see e.Cancel as true, and they see the real close on the second pass.
            base.OnClosing(e); //subclasses can override OnClosing and check e.Cancel for advanced saving operations
        }
        /// <summary>
        /// Window that the window-level animations target: Owner when one is set, otherwise the
        /// application's main window.
        /// </summary>
        private Window Host
        {
            get
            {
                if (Owner != null)
                {
                    return Owner;
                }
                else
                {
                    return Application.Current.MainWindow;
                }
            }
        }

        private void HandleWindowCloseAnimationCompleted(object sender, EventArgs e)
        {
            // Unsubscribing stops this handler from firing again if the same storyboard is reused.
            // The close finishes only after every counted storyboard has completed.
            WindowOutroAnimation.Completed -= HandleWindowCloseAnimationCompleted;
            storyboardWaitCount--;
            if (storyboardWaitCount == 0)
            {
                this.Close();
            }
        }

        private void HandleDialogCloseAnimationCompleted(object sender, EventArgs e)
        {
            DialogOutroAnimation.Completed -= HandleDialogCloseAnimationCompleted;
            storyboardWaitCount--;
            if (storyboardWaitCount == 0)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Clicks are routed by the Name of the element hit; "closeButton" closes this dialog.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // OriginalSource is the innermost element hit, so this routing depends on the template
            // parts carrying exactly these names.
            FrameworkElement fe = e.OriginalSource as FrameworkElement;           

            if (fe != null)
            {
                if (fe.Name == "closeButton")
                {
                    this.Close();
                }
                else if (fe.Name == "minimizeButton")
                {
                    this.WindowState = WindowState.Minimized;
                }
                else if (fe.Name == "maximizeButton")
                {
                    this.WindowState = WindowState.Maximized;
                }
                else if (fe.Name == "top")
                {                    
                    // A press on "top", or on any direct child of captionPanel, starts a window
                    // drag. DragMove needs the left button to be down, which holds inside this
                    // handler.
                    base.OnMouseLeftButtonDown(e);
                    this.DragMove();
                    return;
                }
                else if (fe.Parent is DockPanel)
                {
                    DockPanel dock = fe.Parent as DockPanel;                    
                    if (dock.Name == "captionPanel")
                    {                        
                        base.OnMouseLeftButtonDown(e);
                        this.DragMove();
                        return;
                    }
                }
                else
                {
                    // Any other element: if the cursor shows a resize shape, set near an edge by
                    // OnMouseEnter or OnMouseMove, the press records the start point and captures
                    // the mouse. OnMouseMove then resizes the window and OnMouseUp releases the
                    // capture.
                    base.OnMouseLeftButtonDown(e);
                    if (this.Cursor == _defCursor)
                        return;
                    _lastPoint = e.GetPosition(this);
                    this.CaptureMouse();
                }
            }
            base.OnMouseLeftButtonDown(e);
        }
     
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (this.ResizeMode == ResizeMode.NoResize)
                return;
            Point mousePos = e.GetPosition(this);
            // The corner is checked first because it also satisfies each single-edge test. For
            // example, in a 400 by 300 window, (398, 297) gives SizeNWSE and (398, 150) gives
            // SizeWE.
            if (mousePos.Y > this.ActualHeight - _borderTHold && mousePos.X > this.ActualWidth - _borderTHold)
            {
                this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
            }
            else if (mousePos.X > this.ActualWidth - _borderTHold)
            {
                this.Cursor = System.Windows.Input.Cursors.SizeWE;
            }
            else if (mousePos.Y > this.ActualHeight - _borderTHold)
            {
                this.Cursor = System.Windows.Input.Cursors.SizeNS;
            }
        }
         
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // Ends a resize drag started in OnMouseLeftButtonDown.
            if (this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
            }
        }
      
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this.ResizeMode == ResizeMode.NoResize)
                return;
            Point mousePos = e.GetPosition(this);
            if (this.IsMouseCaptured)
            {
                // The cursor shape chosen before capture decides which dimension changes, and the
                // left and top edges never resize. For example, moving from X 398 to 410 with
                // SizeWE widens the window by 12. A move that would make a size negative returns
                // before updating _lastPoint, so the next move is measured from the old point.
                double deltaX = mousePos.X - _lastPoint.X;
                double deltaY = mousePos.Y - _lastPoint.Y;
                if (this.Cursor == System.Windows.Input.Cursors.SizeWE)
                {
                    if (this.Width + deltaX < 0)
                        return;
                    this.Width += deltaX;
                }
                else if (this.Cursor == System.Windows.Input.Cursors.SizeNS)
                {
                    if (this.Height + deltaY < 0)
                        return;
                    this.Height += deltaY;
                }
                else if (this.Cursor == System.Windows.Input.Cursors.SizeNWSE)
                {
                    if (this.Width + deltaX < 0 || this.Height + deltaY < 0)
                        return;
                    this.Width += deltaX;
                    this.Height += deltaY;
                }
                _lastPoint = mousePos;
            }
            else
            {
                // Inside both thresholds the default cursor comes back. Otherwise the corner,
                // right-edge or bottom-edge shape is chosen as in OnMouseEnter. A point exactly on
                // a threshold matches no branch and keeps the current cursor.
                if (mousePos.X < this.ActualWidth - _borderTHold && mousePos.Y < this.ActualHeight - _borderTHold)
                {
                    this.Cursor = _defCursor;
                }
                else if (mousePos.Y > this.ActualHeight - _borderTHold && mousePos.X > this.ActualWidth - _borderTHold)
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                }
                else if (mousePos.X > this.ActualWidth - _borderTHold)
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                }
                else if (mousePos.Y > this.ActualHeight - _borderTHold)
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                }
            }
        }
      
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Restoring the default cursor means a press after the mouse comes back inside does
            // not start a resize by mistake.
            if (this.Cursor != _defCursor)
                this.Cursor = _defCursor;
        }
     
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            // Double-clicking a direct child of captionPanel toggles between maximized and normal,
            // but only for dialogs that can be resized.
            if (fe != null && fe.Parent is DockPanel && this.ResizeMode != ResizeMode.NoResize)
            {
                DockPanel dock = fe.Parent as DockPanel;
                if (dock.Name == "captionPanel")
                {                    
                    if (this.WindowState == WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Normal;                        
                    }
                    else
                    {
                        this.WindowState = WindowState.Maximized;
                    }
                }
            }
            base.OnMouseDoubleClick(e);
        }
    
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape goes through the normal closing path, outro animations included, and leaves
            // NPDialogResult unchanged.
            if (e.Key == Key.Escape && cancelWithEsc)
            {
                this.Close();
            }
        }
        /// <summary>
        /// The value that NPShowDialog turns into its bool. Subclasses or callers set it before the
        /// dialog closes.
        /// </summary>
        public System.Windows.Forms.DialogResult NPDialogResult
        {
            get
            {
                return this.npDialogResult;
            }
            set
            {
                this.npDialogResult = value;
            }
        }       
    }
}
