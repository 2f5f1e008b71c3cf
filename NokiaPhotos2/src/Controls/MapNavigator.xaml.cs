using Nokia.NokiaPhotos.ClassLibrary;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Nokia.NokiaPhotos.Controls
{
    /// <summary>
    /// Interaction logic for MapNavigator.xaml
    /// </summary>
    public partial class MapNavigator : UserControl
    {
        private Point movemapToDirection = new Point(0, 0);
        private delegate void DragDelegate();
        /// <summary>
        /// Slider positions index this array, so ScaleMax and the slider Maximum follow its length.
        /// Adding or removing an entry here needs the matching change in scalesImp.
        /// </summary>
        uint[] scales = { 40, 50, 60, 70, 80, 90, 100, 200, 300, 400, 500, 1000, 1500, 2000, 2500, 3000, 4000,
              5000, 6000, 7000, 10000, 15000, 20000, 25000, 30000, 35000, 40000, 50000, 60000, 70000, 80000, 90000, 100000,
              200000, 300000, 500000, 750000, 1000000 };
        /// <summary>
        /// Index-aligned with scales: both arrays hold 38 entries, and the same slider position (0
        /// to 37) picks one value from each. The values do not rise steadily within one unit, so
        /// never sort or dedupe this array on its own.
        /// </summary>
        double[] scalesImp = { 100, 150, 200, 200, 250, 300, 300, 600, 1000, 1000, 1500, 3000, 1, 1, 1.5, 2, 2.5, 3, 3.5, 4, 6, 10, 12, 15, 18, 20, 25, 30, 35, 40, 50, 55, 60, 125, 200, 300, 450, 600 };

        public MapNavigator()
        {
            InitializeComponent();
            // The XAML binds the slider Maximum to ScaleMax, which is why this control is set as
            // the slider's DataContext.
            ScaleSlider.DataContext = this;

            // Find the togglebutton of the popup so that we can use it's unloaded event
                        this.FinderBalloon.Template.FindName("ToggleButton", this.FinderBalloon);
        }

        private void FinderBalloon_PopupOpened(object sender, RoutedEventArgs e)
        {
        }

        public enum Direction { Up, Down, Left, Right };

        public event RoutedEventHandler DirectionChanged
        {
            add { AddHandler(DirectionChangedEvent, value); }
            remove { RemoveHandler(DirectionChangedEvent, value); }
        }

        public event RoutedEventHandler ScaleChanged
        {
            add { AddHandler(ScaleChangedEvent, value); }
            remove { RemoveHandler(ScaleChangedEvent, value); }
        }

        public event RoutedEventHandler MoveTo
        {
            add { AddHandler(MoveToEvent, value); }
            remove { RemoveHandler(MoveToEvent, value); }
        }

        public event RoutedEventHandler FinderClick
        {
            add { AddHandler(FinderClickEvent, value); }
            remove { RemoveHandler(FinderClickEvent, value); }
        }

        public static readonly RoutedEvent DirectionChangedEvent = EventManager.RegisterRoutedEvent("DirectionChanged",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MapNavigator));

        public static readonly RoutedEvent ScaleChangedEvent = EventManager.RegisterRoutedEvent("ScaleChanged",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MapNavigator));

        public static readonly RoutedEvent MoveToEvent = EventManager.RegisterRoutedEvent("MoveTo",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MapNavigator));

        public static readonly RoutedEvent FinderClickEvent = EventManager.RegisterRoutedEvent("FinderClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MapNavigator));

        public Slider MapSlider
        {
            get { return ScaleSlider; }
        }

        public uint GetScale(uint scale)
        {
            // The parameter is unsigned, so only the upper bound needs checking. Any position past
            // ScaleMax yields 0 instead of an index error.
            if (scale <= ScaleMax)
            {
                return scales[scale]; 
            }
            else
            {
                return 0;
            }
        }

        public double GetScaleImp(uint scale)
        {
            // Same bound as GetScale, because both arrays share ScaleMax.
            if (scale <= ScaleMax)
            {
                return scalesImp[scale];
            }
            else
            {
                return 0;
            }
        }

        public double ScaleImp
        {
            get
            {
                // IsSnapToTickEnabled with TickFrequency 1 keeps the slider value whole, so the
                // cast does not drop a fraction.
                return GetScaleImp((uint)ScaleSlider.Value);
            }
        }

        public uint Scale
        {
            get
            {
                return GetScale((uint)ScaleSlider.Value);
            }
            set
            {
                // Picks the first entry within 1 of the value. If nothing matches, the slider
                // keeps its current position. The subtraction is done in uint and wraps, and the
                // int cast turns it back into a small signed difference. For example, 49 - 50
                // wraps to 4294967295, which casts to -1, and Math.Abs gives 1, so 49 selects 50.
                for (int i = 0; i < scales.Length; i++)
                {
                    if (Math.Abs((int)(value - scales[i])) < 2)
                    {
                        ScaleSlider.Value = i;
                        break;
                    }
                }
            }
        }

        public int ScaleMax
        {
            get
            {
                return scales.Length - 1;
            }
        }

        /// <summary>
        /// True while the idle loop keeps raising MoveTo for the joystick.
        /// </summary>
        public bool JoyStickDragging
        {
            get
            {
                return joystickDragging;
            }
        }

        protected void RotateUp_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs a)
        {
            // Raised from PreviewMouseLeftButtonDown, so each press produces exactly one step, and
            // holding the button does not repeat it.
            DirectionChangedEventArgs args = new DirectionChangedEventArgs(DirectionChangedEvent, this);
            args.Dir = MapNavigator.Direction.Up;
            RaiseEvent(args);
        }

        protected void RotateDown_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs a)
        {
            DirectionChangedEventArgs args = new DirectionChangedEventArgs(DirectionChangedEvent, this);
            args.Dir = MapNavigator.Direction.Down;
            RaiseEvent(args);
        }

        protected void RotateRight_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs a)
        {
            DirectionChangedEventArgs args = new DirectionChangedEventArgs(DirectionChangedEvent, this);
            args.Dir = MapNavigator.Direction.Right;
            RaiseEvent(args);
        }

        protected void RotateLeft_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs a)
        {
            DirectionChangedEventArgs args = new DirectionChangedEventArgs(DirectionChangedEvent, this);
            args.Dir = MapNavigator.Direction.Left;
            RaiseEvent(args);
        }

        private void ScaleValueChanged(object sender, RoutedEventArgs a)
        {
            // Guards the index into both arrays before the event args are built. Only in-range
            // positions raise ScaleChanged.
            if ((int)(ScaleSlider.Value) >= 0 && (int)(ScaleSlider.Value) < scales.Length)
            {
                ScaleChangedEventArgs args = new ScaleChangedEventArgs(ScaleChangedEvent, this);
                // Both scale values come from the same index, so handlers always receive a
                // matching pair.
                args.Scale = scales[(int)(ScaleSlider.Value)];
                args.ScaleImp = scalesImp[(int)(ScaleSlider.Value)];
                RaiseEvent(args);
            }
        }

        private void FinderButtonClicked(object sender, RoutedEventArgs a)
        {
            RoutedEventArgs args = new RoutedEventArgs(FinderClickEvent, this);
            RaiseEvent(args);
        }

        #region JoyStick

        // Click location from base window coordinates to this joystick canvas coordinates.
        private System.Windows.Point joystick_StartPoint;
        // Click location from base window coordinates to this joystick canvas coordinates.
        // Mapped to joystick size set coordinate because render transformation has changed current joystick size.
        private System.Windows.Point joystick_OriginalResizedPoint;
        // Joystick start location in its parent canvas coordinates (Modify this coordinate, while joystick was moved).
        private System.Windows.Point joystick_OriginalPoint;
        // Mouse captured flag.
        private bool joystick_MouseIsDown = false;
        // These dependency properties are saved while "drag navigation buttons" are unpressed.
        // Those dependency properties will be unresetted, once "drag navigation buttons" are
        // unpressed.
        /// <summary>
        /// Currently set rotate up and down dependency property.
        /// </summary>
        private DependencyProperty m_currentJoystickRotateYDP = null;
        /// <summary>
        /// Currently set rotate left and right dependency property.
        /// </summary>
        private DependencyProperty m_currentJoystickRotateXDP = null;
        /// <summary>
        /// Currently set navigation rotate dependency property.
        /// </summary>
        private DependencyProperty m_currentNavigationRotateDP = null;
        private double NAVIGATION_JOYSTICK_MAX_DEFLECTION = 10d;
        private double NAVIGATION_JOYSTICK_ROTATE_RATE = 0.001; // 100.0~ 30 fps.

        /// <summary>
        /// Joystick mouse down action handler.
        /// </summary>
        /// <param name="sender">Dummy parameter.</param>
        /// <param name="args">Event arguments.</param>
        protected void Joystick_MouseDown(object sender, MouseButtonEventArgs args)
        {
            joystick_MouseIsDown = true;

            // Saved before the button is moved so Joystick_CancelDragging can put it back.
            joystick_OriginalPoint = new Point(Canvas.GetLeft(btnJoystick), Canvas.GetTop(btnJoystick));

            // Shrinks the ball to half size around its centre while it is held.
            // Joystick_CancelDragging restores scale 1.
            JoystickBall.RenderTransform = new ScaleTransform(0.5, 0.5);
            Canvas.SetLeft(btnJoystick, -2);
            Canvas.SetTop(btnJoystick, -13);

            // Save joystick start point.
            joystick_StartPoint = args.GetPosition(canvasJoystick);
            // Reposition.
            joystick_OriginalResizedPoint = new Point(Canvas.GetLeft(btnJoystick), Canvas.GetTop(btnJoystick));
        }

        private static void OnRotateLeftRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        // CLR Property Wrapper
        double m_fRotateLeftRight;

        /// <summary>
        /// Rotate left or right in percentages.
        /// </summary>
        public static readonly DependencyProperty RotateLeftRightProperty =
            DependencyProperty.Register("RotateLeftRight", typeof(double), typeof(PageMap), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnRotateLeftRightChanged)));
        /// <summary>
        /// Rotate left or right in percentages.
        /// </summary>
        public double RotateLeftRight
        {
            get { return m_fRotateLeftRight; }
            // Do not call set when the value is outside the range [-1.0 1.0].
            set
            {
                System.Diagnostics.Trace.WriteLine("RotateLeftRight set to: " + value.ToString());
                SetValue(RotateLeftRightProperty, value);
            }
        }

        private static void OnRotateUpDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        // CLR Property Wrapper
        double m_fRotateUpDown;

        /// <summary>
        /// Rotate up or down in percentages.
        /// </summary>
        public static readonly DependencyProperty RotateUpDownProperty =
            DependencyProperty.Register("RotateUpDown", typeof(double), typeof(PageMap), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnRotateUpDownChanged)));

        /// <summary>
        /// Rotate up or down in percentages.
        /// </summary>
        public double RotateUpDown
        {
            get { return m_fRotateUpDown; }
            // Do not call set when the value is outside the range [-1.0 1.0].
            set
            {
                System.Diagnostics.Trace.WriteLine("RotateUpDown set to: " + value.ToString());
                SetValue(RotateUpDownProperty, value);
            }
        }

        bool joystickDragging = false;
        bool joystickIdleQueued = false;

        /// <summary>
        /// Joystick dragging event.
        /// </summary>
        /// <param name="sender">Dummy parameter.</param>
        /// <param name="args">Event arguments.</param>
        protected void Joystick_Dragging(object sender, System.Windows.Input.MouseEventArgs args)
        {
            // PreviewMouseMove also fires without a press, so movement only counts between
            // Joystick_MouseDown and Joystick_CancelDragging.
            if (joystick_MouseIsDown)
            {
                // End point 'Mouse Move'.
                Point end_point = args.GetPosition(canvasJoystick);
                // Get joystick moving tangent.
                System.Drawing.PointF point_to_navi_direction = new System.Drawing.PointF((float)(end_point.X - joystick_StartPoint.X),
                    (float)(end_point.Y - joystick_StartPoint.Y));
                // Deflection.
                double deflection = System.Math.Sqrt(point_to_navi_direction.X * point_to_navi_direction.X + point_to_navi_direction.Y * point_to_navi_direction.Y);
                // Set maximum deflection value.
                System.Drawing.PointF resized_point_to_navi_direction = point_to_navi_direction;
                // Clamps the drag vector to a circle of radius NAVIGATION_JOYSTICK_MAX_DEFLECTION
                // while keeping its direction. For example, a drag of (30, 40) has deflection 50
                // and becomes (6, 8).
                if (deflection > NAVIGATION_JOYSTICK_MAX_DEFLECTION)
                {
                    resized_point_to_navi_direction = new System.Drawing.PointF((float)(point_to_navi_direction.X * NAVIGATION_JOYSTICK_MAX_DEFLECTION / deflection),
                        (float)(point_to_navi_direction.Y * NAVIGATION_JOYSTICK_MAX_DEFLECTION / deflection));
                }
                // Joystick location. (original + deflection)
                double joystickLocationX = resized_point_to_navi_direction.X + joystick_OriginalResizedPoint.X;
                double joystickLocationY = resized_point_to_navi_direction.Y + joystick_OriginalResizedPoint.Y;

                // Set joystick location.
                Canvas.SetLeft(btnJoystick, joystickLocationX);
                Canvas.SetTop(btnJoystick, joystickLocationY);

                // Navigate value.
                Point navigationValue = new Point(
                    NAVIGATION_JOYSTICK_ROTATE_RATE * (double)resized_point_to_navi_direction.X,
                    NAVIGATION_JOYSTICK_ROTATE_RATE * (double)resized_point_to_navi_direction.Y
                    );
                // The pan step is the clamped offset times NAVIGATION_JOYSTICK_ROTATE_RATE. For
                // example, (6, 8) becomes (0.006, 0.008) per MoveTo event. The idle loop reads
                // this field, so a later mouse move changes the speed of a chain that is already
                // running.
                movemapToDirection = navigationValue;
                // -- Move map according to joystick deviation.
                joystickDragging = true;
                // Unless a call is already queued, raises MoveTo right away, and as long as
                // joystickDragging is true it queues further calls. This keeps the map moving
                // while the mouse is held still off centre.
                if (!joystickIdleQueued)
                {
                    OnIdle(); // First call, which requests further idle calls while dragging.
                }

                // Save dependency.
                m_currentJoystickRotateYDP = RotateUpDownProperty;
                m_currentJoystickRotateXDP = RotateLeftRightProperty;
            }
        }

        private void OnIdle()
        {
            joystickIdleQueued = false;
            try
            {
                // A zero offset, meaning the mouse is back at the press point, ends the loop
                // without raising MoveTo.
                if (movemapToDirection.X == 0 && movemapToDirection.Y == 0)
                {
                    joystickDragging = false;
                }
                else
                {
                    MoveToEventArgs args = new MoveToEventArgs(MoveToEvent, this);
                    args.PointTo = movemapToDirection;
                    RaiseEvent(args);

                    // Re-queues only while the flag is set. After Joystick_CancelDragging clears
                    // it, the next queued call raises one last MoveTo and then stops.
                    if (joystickDragging)
                    {
                        // ApplicationIdle priority lets input and rendering run between steps, so
                        // PreviewMouseLeftButtonUp can still clear joystickDragging and end the
                        // chain.
                        joystickIdleQueued = true;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new DragDelegate(OnIdle));
                    }
                }
            }
            catch (Exception anException)
            {
                // Exceptions are logged as warnings rather than rethrown, so a failing MoveTo
                // handler does not break the dispatcher loop.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(anException);
            }
        }
        
        /// <summary>
        /// Joystick mouse drag end event.
        /// </summary>
        /// <param name="sender">Dummy parameter.</param>
        /// <param name="args">Event arguments.</param>
        protected void Joystick_CancelDragging(object sender, System.Windows.Input.MouseEventArgs args)
        {
            // Must be cleared before anything else so the pending idle callback stops rescheduling
            // itself.
            joystickDragging = false;
            // Reset, which causes RotateLeftRight properties to be 0, which in turn
            // resets the movement in map:
            this.RotateLeftRight = this.RotateLeftRight;
            this.RotateUpDown = this.RotateUpDown;

            joystick_MouseIsDown = false;

            JoystickBall.RenderTransform = new ScaleTransform(1, 1);
            // Restores the position saved on mouse down, undoing the -2/-13 offset and the drag
            // deflection.
            Canvas.SetLeft(btnJoystick, joystick_OriginalPoint.X);
            Canvas.SetTop(btnJoystick, joystick_OriginalPoint.Y);

            // Reset.
            if (m_currentNavigationRotateDP != null)
            {
                // Passing null to BeginAnimation removes any animation on the property, so its
                // base value shows again.
                this.BeginAnimation(m_currentNavigationRotateDP, null);
            }

            // Reset.
            if (m_currentJoystickRotateYDP != null)
            {
                this.BeginAnimation(m_currentJoystickRotateYDP, null);
            }
            // Reset.
            if (m_currentJoystickRotateXDP != null)
            {
                this.BeginAnimation(m_currentJoystickRotateXDP, null);
            }
        }
        #endregion

        /// <summary>
        /// Window Style SWP_NOSIZE constant
        /// </summary>
        private const uint SWP_NOSIZE = 0x0001;

        /// <summary>
        /// Window Style SWP_NOMOVE constant
        /// </summary>
        private const uint SWP_NOMOVE = 0x0002;

        /// <summary>
        /// Handle for Window Style HWND_NOTOPMOST constant
        /// </summary>
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);

        /// <summary>
        /// Sets a window to be a topmost window or a regular window
        /// </summary>
        /// <param name="hWnd">Window handle</param>
        /// <param name="hWndInsertAfter">Window style</param>
        /// <param name="X">X position of the window</param>
        /// <param name="Y">Y position of the window</param>
        /// <param name="cx">Width of the window</param>
        /// <param name="cy">Height of the window</param>
        /// <param name="uFlags">Flags</param>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
    }
}
