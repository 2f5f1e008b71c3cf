/*
 * Provides a shared base for the application's dialogs, derived from NDialog, that adds animated
 * opening and closing, a help button in the caption, custom dragging and edge resizing, Escape to
 * close and a modal result check. The constructor sets flow direction, owner and startup location
 * and hooks Loaded, where the help button is inserted into the element named captionPanel; each
 * activation then shows or hides that button depending on whether a binding for
 * ApplicationCommands.Help exists. Closing is intercepted once so outro storyboards can run, with
 * storyboardWaitCount tracking how many are pending before Close is called again. The mouse
 * overrides share _defCursor, _lastPoint and mouse capture to turn a band along the right and
 * bottom edges into a resize handle.
 */
namespace Nokia.NokiaPhotos.Dialogs
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Media.Animation;
    using System.ComponentModel;
    using Nokia.PCFramework.UI.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Threading;
    using NPResources = Nokia.NokiaPhotos.NPResources;
    using Nokia.NokiaPhotos.ClassLibrary;
    using System.Windows.Media;


    public abstract class NPDialogBase : NDialog
    {
        /// <summary>
        /// Width of the band along the right and bottom edges that acts as a resize handle; with
        /// ActualWidth 400, any pointer X above 395 counts as the right edge.
        /// </summary>
        const int _borderTHold = 5 ;
       
        /// <summary>
        /// The four storyboard properties are played by OnActivated (intro) and OnClosing (outro);
        /// the Window ones target Host, the Dialog ones target this dialog.
        /// </summary>
        public static readonly DependencyProperty WindowIntroAnimationProperty = 
            DependencyProperty.Register("WindowIntroAnimation",
            typeof(Storyboard),
            typeof(NPDialogBase));

        public static readonly DependencyProperty WindowOutroAnimationProperty = 
            DependencyProperty.Register("WindowOutroAnimation",
            typeof(Storyboard),
            typeof(NPDialogBase));

        public static readonly DependencyProperty DialogIntroAnimationProperty =
            DependencyProperty.Register("DialogIntroAnimation",
            typeof(Storyboard),
            typeof(NPDialogBase));

        public static readonly DependencyProperty DialogOutroAnimationProperty = 
            DependencyProperty.Register("DialogOutroAnimation",
            typeof(Storyboard),
            typeof(NPDialogBase));

        /// <summary>
        /// Bound in the constructor to HandleCloseCommand, so executing it from an element inside
        /// the dialog closes the dialog through the normal OnClosing path.
        /// </summary>
        public static readonly RoutedCommand OkCommand = new RoutedCommand();

        /// <summary>
        /// When false, OnKeyDown ignores Escape; cancelWithEsc starts as true.
        /// </summary>
        public bool CancelWithEsc
        {
            get { return cancelWithEsc; }
            set { cancelWithEsc = value; }
        }

        /// <summary>
        /// Set on the first activation so the intro animations play only once.
        /// </summary>
        private bool hasBeenActivated;
        /// <summary>
        /// Set on the first close request; the later OnClosing pass, triggered once the outro
        /// storyboards finish, skips the interception and lets the window close.
        /// </summary>
        private bool hasBeenClosed;
        /// <summary>
        /// Number of outro storyboards still running; each completion handler decrements it, and
        /// the one that brings it to zero calls Close again.
        /// </summary>
        private int storyboardWaitCount;

        private bool cancelWithEsc = true;

        public NPDialogBase()
        {
            // Captured before any resize cursor is set, so the mouse handlers can tell that no
            // edge is under the pointer by comparing against it, and can restore it.
            _defCursor = this.Cursor; 
            
            // Layout direction follows the text direction of the current thread's culture.
            if (Thread.CurrentThread.CurrentCulture.TextInfo.IsRightToLeft)
           {
                FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
            }
            ShowInTaskbar = false;
            this.CommandBindings.Add(new CommandBinding(OkCommand, HandleCloseCommand));
            // Only an initialized main window is used as owner; otherwise the dialog centres on
            // the screen, and Host falls back to Application.Current.MainWindow.
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsInitialized)
            {
                Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // The help button can only be inserted once the visual tree exists, hence the Loaded
            // handler rather than the constructor.
            base.Loaded += new RoutedEventHandler(NPDialogBase_Loaded);
        }

        /// <summary>
        /// Writes one event log entry whose source is the localized application name and whose text
        /// is prefixed with the dialog title; any exception raised while logging is caught and
        /// discarded so logging cannot break the dialog.
        /// </summary>
        private void LogMessageImpl ( string strMessage , EventLogEntryType eType )
        {
            try
            {
                NPEventLogger eventLogger = new NPEventLogger(Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"),
                     this.Title + " : " + strMessage, eType);

                eventLogger.WriteLogEntry();
            }
            catch (Exception )
            {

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

        /// <summary>
        /// Adds a button, styled by the DialogHelpButtonStyle resource and bound to
        /// ApplicationCommands.Help, to the right end of the captionPanel dock panel; if that panel
        /// is not found, only a warning is logged and the dialog has no help button.
        /// </summary>
        private void NPDialogBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Retreive the CaptionPanel 
            DockPanel captionPanel = FindNextChildElement(typeof(DockPanel), this, "captionPanel") as DockPanel;
            if (captionPanel != null)
            {
                // Create the button to be added 
                Button btn = new Button();
                if (btn != null)
                {
                    if (FindResource("DialogHelpButtonStyle") as Style != null)
                    {
                        // The name lets SetHelpButtonVisibility find this button again with
                        // FindNextChildElement.
                        btn.Name = "helpButton";
                        btn.Style = FindResource("DialogHelpButtonStyle") as Style;
                        btn.Command = ApplicationCommands.Help;
                        DockPanel.SetDock(btn, Dock.Right);
                        captionPanel.Children.Add(btn);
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
        ///  Method to set the Visibility of  the  help buttons called on Activated 
        /// </summary>
        private void SetHelpButtonVisibility()
        {
            // Retrieve the help button 
            Button helpButton = FindNextChildElement(typeof(Button), this, "helpButton") as Button;
            // Visible only when some binding's command is ApplicationCommands.Help. Hidden, unlike
            // Collapsed, keeps the button's space in the caption.
            if (helpButton != null)
            {
                // Only the dialog's own CommandBindings are checked, so a derived dialog makes the
                // button visible by adding a binding for ApplicationCommands.Help.
                if (CommandBindings != null)
                {
                    // Find out if there is a CommandBinding for ApplicationCommands.Help 
                    string commandName;
                    foreach(CommandBinding cmdBind in CommandBindings)
                    {
                        if(cmdBind.Command != null && cmdBind.Command is RoutedUICommand)
                        {
                             commandName  = (cmdBind.Command as RoutedUICommand).Text;
                             if (cmdBind.Command == ApplicationCommands.Help)
                             {
                                 helpButton.Visibility = Visibility.Visible;
                                 return;
                             }

                        }
                    }
                    // Reached when no binding matched; the hiding is logged as information on each
                    // such activation.
                    LogInfoMessage( "SetHelpButtonVisibility : btn.Visibility = Visibility.Hidden");
                    helpButton.Visibility = Visibility.Hidden;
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
        /// Searches the visual tree below the parent for an element of the given type and name.
        /// </summary>
        /// <returns>The element found, or null</returns>
        public static DependencyObject FindNextChildElement(Type typeToFind, DependencyObject parent, string NameToFind)
        {
            // Depth-first, pre-order search: each child is tested and, if it does not match, its
            // subtree is searched before the next sibling, so the first match in that order is
            // returned.
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            DependencyObject child;
            for (int i = 0; i < childrenCount; i++)
            {
                // Types are compared exactly, so an element whose class derives from typeToFind
                // never matches, although its children are still searched.
                child = VisualTreeHelper.GetChild(parent, i);
                // Check the type of "Child" & If its of the same type is FE .
                // If FE then go for digging childern for FE with type & name.
                // If Not FE then go for digging childern 
                if (child.GetType() == typeToFind)
                {
                    if (child is FrameworkElement)
                    {
                        if ((child as FrameworkElement).Name == NameToFind)
                        {
                            return child;
                        }
                        else
                        {
                            // A FrameworkElement of the right type but another name may still
                            // contain the target, so its subtree is searched too.
                            child = FindNextChildElement(typeToFind, child, NameToFind);
                            if (child != null)
                            {
                                return child;
                            }
                        }
                    }
                    // Is not a Framework Element 
                    else if (child.ToString() == NameToFind)
                    {
                        // Elements that are not FrameworkElements have no Name, so their
                        // ToString() text is compared instead; one of those that does not match is
                        // not searched further.
                        return child;
                    }
                }
                else
                {
                    child = FindNextChildElement(typeToFind, child, NameToFind);
                    if (child != null)
                    {
                        return child;
                    }
                }
            }

            // Null when parent has no visual children or nothing in its subtree matches.
            return null;
        }


        /// <summary>
        /// Close command.handler
        /// </summary>
        private void HandleCloseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Marking the command handled stops further routing; Close goes through OnClosing, so
            // the outro animations still play.
            e.Handled = true;
            this.Close();
        }

        /// <summary>
        /// Shows the dialog modally
        /// </summary>
        /// <returns>True if the dialog result is OK or Yes</returns>
        public bool NPShowDialog()
        {
            // Blocks until the dialog closes; the answer comes from NPDialogResult, which the
            // derived dialog must set, and any other value, including the default None, gives
            // false.
            ShowDialog();
            return (this.npDialogResult == System.Windows.Forms.DialogResult.OK || this.npDialogResult == System.Windows.Forms.DialogResult.Yes);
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

        protected override void OnActivated(EventArgs e)
        {
            // Refreshed on every activation, so the button reflects the command bindings present
            // at that moment.
            SetHelpButtonVisibility();
            base.OnActivated(e); 
            if (!hasBeenActivated)
            {
                hasBeenActivated = true;

                if (WindowIntroAnimation != null)
                {
                    Storyboard sb = WindowIntroAnimation;
                    // The window intro animates Host, the owner or main window, rather than the
                    // dialog itself.
                    sb.Begin(Host);
                }

                if (DialogIntroAnimation != null)
                {
                    Storyboard sb = DialogIntroAnimation;
                    if (sb != null) sb.Begin(this);
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // First close request: cancel it, start whichever outro storyboards exist and count
            // them; if there are none the cancel is undone and the window closes at once.
            if (!hasBeenClosed)
            {
                e.Cancel = true;
                hasBeenClosed = true;

                {
                    Storyboard sb = WindowOutroAnimation;
                    if (sb != null)
                    {
                        FrameworkElement Elmnt = Host;
                        // The completion handler is attached before Begin so the storyboard's
                        // completion is seen; the handler detaches itself when it runs.
                        sb.Completed += new EventHandler(HandleWindowCloseAnimationCompleted);
                        sb.Begin(Elmnt);
                        storyboardWaitCount++;
                    }
                }

                {
                    Storyboard sb = DialogOutroAnimation;
                    if (sb != null)
                    {
                        sb.Completed += new EventHandler(HandleDialogCloseAnimationCompleted);
                        sb.Begin(this);
                        storyboardWaitCount++;
                    }
                }

                if (storyboardWaitCount == 0)
                {
                    e.Cancel = false;
                }

            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Target for the window animations: the owner if set, otherwise the application's main
        /// window.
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

        /// <summary>
        /// Detaches itself so a reused storyboard does not call it again, and closes only when the
        /// other outro, if one was started, has also finished.
        /// </summary>
        private void HandleWindowCloseAnimationCompleted(object sender, EventArgs e)
        {
            this.WindowOutroAnimation.Completed -= HandleWindowCloseAnimationCompleted;
            storyboardWaitCount--;
            if (storyboardWaitCount == 0)
            {
                this.Close();
            }
        }

        private void HandleDialogCloseAnimationCompleted(object sender, EventArgs e)
        {
            this.DialogOutroAnimation.Completed -= HandleDialogCloseAnimationCompleted;
            storyboardWaitCount--;
            if (storyboardWaitCount == 0)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Dispatches on the element under the mouse: caption buttons close, minimize or maximize;
        /// an element named top or a child of captionPanel starts a window drag; other elements
        /// whose parent is not a DockPanel start a resize when a resize cursor is showing.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            FrameworkElement elmnt = e.OriginalSource as FrameworkElement;

            if (elmnt != null)
            {
                if (elmnt.Name == "closeButton")
                {
                    this.Close();
                }
                else if (elmnt.Name == "minimizeButton")
                {
                    this.WindowState = WindowState.Minimized;
                }
                else if (elmnt.Name == "maximizeButton")
                {
                    this.WindowState = WindowState.Maximized;
                }
                else if (elmnt.Name == "top")
                {
                    base.OnMouseLeftButtonDown(e);
                    this.DragMove();
                    return;
                }
                else if (elmnt.Parent is DockPanel)
                {
                    DockPanel dockPanel = elmnt.Parent as DockPanel;
                    if (dockPanel.Name == "captionPanel")
                    {
                        base.OnMouseLeftButtonDown(e);
                        this.DragMove();
                        return;
                    }
                }
                else
                {
                    base.OnMouseLeftButtonDown(e);

                    // A default cursor means OnMouseEnter or OnMouseMove found no edge under the
                    // pointer, so no resize starts.
                    if (this.Cursor == _defCursor)
                        return;

                    // Capturing the mouse keeps move events arriving while the pointer goes past
                    // the window edge; OnMouseUp releases it.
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

            Point mPoint = e.GetPosition(this);

            // The corner test comes first so it takes priority over the single-edge cursors.
            if (mPoint.Y > this.ActualHeight - _borderTHold && mPoint.X > this.ActualWidth - _borderTHold)
            {
                this.Cursor = Cursors.SizeNWSE;
            }
            else if (mPoint.X > this.ActualWidth - _borderTHold)
            {
                this.Cursor = Cursors.SizeWE;
            }
            else if (mPoint.Y > this.ActualHeight - _borderTHold)
            {
                this.Cursor = Cursors.SizeNS;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (this.IsMouseCaptured)
                this.ReleaseMouseCapture();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (this.ResizeMode == ResizeMode.NoResize)
                return;

            Point mPoint = e.GetPosition(this);

            // While captured, the window changes size by the pointer's movement since the last
            // event along the axes the current cursor allows; for example, Width 400, last X 397
            // and new X 407 give deltaX 10 and Width 410.
            if (this.IsMouseCaptured)
            {

                double deltaX = mPoint.X - _lastPoint.X;
                double deltaY = mPoint.Y - _lastPoint.Y;

                if (this.Cursor == Cursors.SizeWE)
                {
                    // A step that would make the size negative is skipped, and _lastPoint stays
                    // unchanged so the next delta is measured from the same point.
                    if (this.Width + deltaX < 0)
                    {
                        return;
                    }
                    this.Width += deltaX;
                }
                else if (this.Cursor == Cursors.SizeNS)
                {
                    if (this.Height + deltaY < 0)
                    {
                        return;
                    }
                    this.Height += deltaY;
                }
                else if (this.Cursor == Cursors.SizeNWSE)
                {
                    if (this.Width + deltaX < 0 || this.Height + deltaY < 0)
                    {
                        return;
                    }

                    this.Width += deltaX;
                    this.Height += deltaY;
                }

                _lastPoint = mPoint;
            }
            else
            {
                // Not resizing: pick the cursor from the pointer position; inside both thresholds
                // it returns to the default.
                if (mPoint.X < this.ActualWidth - _borderTHold && mPoint.Y < this.ActualHeight - _borderTHold)
                {
                    this.Cursor = _defCursor;
                }
                else if (mPoint.Y > this.ActualHeight - _borderTHold && mPoint.X > this.ActualWidth - _borderTHold)
                {
                    this.Cursor = Cursors.SizeNWSE;
                }
                else if (mPoint.X > this.ActualWidth - _borderTHold)
                {
                    this.Cursor = Cursors.SizeWE;
                }
                else if (mPoint.Y > this.ActualHeight - _borderTHold)
                {
                    this.Cursor = Cursors.SizeNS;
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Leaving the window restores the default cursor so a resize cursor does not linger.
            if (this.Cursor != _defCursor)
            {
                this.Cursor = _defCursor;
            }

        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            FrameworkElement elmnt = e.OriginalSource as FrameworkElement;

            if (elmnt != null)
            {
                // Double-clicking a child of captionPanel toggles between maximized and normal,
                // only on resizable dialogs.
                if (elmnt.Parent is DockPanel && this.ResizeMode != ResizeMode.NoResize)
                {
                    DockPanel dockPanel = elmnt.Parent as DockPanel;
                    if (dockPanel.Name == "captionPanel")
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
            }

            base.OnMouseDoubleClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (CancelWithEsc)
                {
                    // Close goes through OnClosing, so Escape also plays the outro animations.
                    this.Close();
                }
            }
        }

        Cursor _defCursor;

        /// <summary>
        /// Last pointer position relative to the window, the origin for the next resize delta.
        /// </summary>
        Point _lastPoint;

        /// <summary>
        /// Result read by NPShowDialog; stays at the default None unless it is set.
        /// </summary>
        private System.Windows.Forms.DialogResult npDialogResult;
        public System.Windows.Forms.DialogResult NPDialogResult
        {
            get
            {
                return npDialogResult;
            }
            set
            {
                npDialogResult = value;
            }
        }
    }
}
