/*
 * Implements a borderless floating tool window owned by the main window. It moves itself when its
 * caption area is dragged and resizes itself from its right, bottom and bottom-right edges.
 * OnMouseMove (and OnMouseEnter) pick a resize cursor whenever the pointer is within the border
 * threshold of an edge. OnMouseLeftButtonDown captures the mouse only while such a cursor is
 * showing, OnMouseMove then grows or shrinks the window by each pointer delta, and OnMouseUp
 * releases the capture. Closing is always cancelled, so the window stays alive.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.NPResources;


namespace Nokia.NokiaPhotos.Windows
{
    /// <summary>
    /// Interaction logic for FloatingTagWindow.xaml
    /// </summary>
    public partial class FloatingTagWindow : Window
    {
        /// <summary>
        /// Width in device-independent pixels of the band along the right and bottom edges that
        /// counts as a resize handle.
        /// </summary>
        private const int _borderTHold = 5;

        public FloatingTagWindow()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            // Having the main window as Owner keeps this window above it and hidden from the
            // taskbar.
            Owner = NPUIGlobals.MainWindow;
        }

        /// <summary>
        /// Cursor shown away from the edges; a press while this cursor is active starts no resize.
        /// </summary>
        Cursor _defCursor;

        private void FloatingTagWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Pressing on an element inside the DockPanel named captionPanel, or on the element named
        /// Header2, drags the window. Any other press starts a resize only if an edge cursor is
        /// showing.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            if (fe != null)
            {
                //If OrginalSource is Panel Move Window
                if (fe.Parent is System.Windows.Controls.DockPanel)
                {
                    System.Windows.Controls.DockPanel dp = fe.Parent as System.Windows.Controls.DockPanel;
                    // DragMove blocks until the button is released, and the return skips the base
                    // call at the end.
                    if (dp.Name == "captionPanel")
                    {
                        base.OnMouseLeftButtonDown(e);
                        DragMove();
                        return;
                    }
                }
                else
                {
                    //Drag Window when window control panel is present
                    if (fe.Name == "Header2")
                    {
                        base.OnMouseLeftButtonDown(e);
                        DragMove();
                        return;
                    }
                    else
                    {
                        base.OnMouseLeftButtonDown(e);

                        //If window size cannot be modified
                        if (Cursor == _defCursor)
                            return;

                        // Stores the start point for OnMouseMove's deltas. Capturing the mouse
                        // keeps move events arriving even when the pointer leaves the window.
                        _lastPoint = e.GetPosition(this);
                        CaptureMouse();
                    }
                }
            }
            base.OnMouseLeftButtonDown(e);
        }


        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            //Prevent diagnoal resize when window size cannot be modified
            if (ResizeMode == ResizeMode.NoResize)
                return;

            // With ActualWidth 300, a pointer at X 297 is past 295, so the cursor becomes SizeWE.
            // The corner test comes first so the diagonal cursor wins when both edges match.
            Point p = e.GetPosition(this);
            if (p.Y > this.ActualHeight - _borderTHold && p.X > this.ActualWidth - _borderTHold)
                this.Cursor = Cursors.SizeNWSE;
            else if (p.X > this.ActualWidth - _borderTHold)
                this.Cursor = Cursors.SizeWE;
            else if (p.Y > this.ActualHeight - _borderTHold)
                this.Cursor = Cursors.SizeNS;
        }

        /// <summary>
        /// Releasing capture ends any resize in progress; later moves only update the cursor.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
        }


        Point _lastPoint;
        /// <summary>
        /// While captured, the current cursor decides which dimension changes. Otherwise the move
        /// only picks the cursor for the pointer's position.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (ResizeMode == ResizeMode.NoResize)
                return;

            Point p = e.GetPosition(this);
            if (IsMouseCaptured)
            {
                // Deltas are measured from the previous move event, not from the press. Example:
                // last point (290,100), now (300,104) with SizeWE, so x is 10 and Width goes from
                // 300 to 310.
                double x = p.X - _lastPoint.X;
                double y = p.Y - _lastPoint.Y;

                if (this.Cursor == Cursors.SizeWE)
                {
                    // A change that would make the size negative is skipped, and _lastPoint is
                    // left unchanged for that event.
                    if (this.Width + x < 0)
                        return;
                    this.Width += x;
                }
                else if (this.Cursor == Cursors.SizeNS)
                {
                    if (this.Height + y < 0)
                        return;
                    this.Height += y;
                }
                else if (this.Cursor == Cursors.SizeNWSE)
                {
                    if (this.Width + x < 0 || this.Height + y < 0)
                        return;

                    this.Width += x;
                    this.Height += y;
                }

                // Resetting the reference point each event keeps every resize step incremental.
                _lastPoint = p;
            }
            else
            {
                // Inside both borders the default cursor is restored. The corner case is tested
                // before the single-edge cases.
                if (p.X < this.ActualWidth - _borderTHold && p.Y < this.ActualHeight - _borderTHold)
                    this.Cursor = _defCursor;
                else if (p.Y > this.ActualHeight - _borderTHold && p.X > this.ActualWidth - _borderTHold)
                    this.Cursor = Cursors.SizeNWSE;
                else if (p.X > this.ActualWidth - _borderTHold)
                    this.Cursor = Cursors.SizeWE;
                else if (p.Y > this.ActualHeight - _borderTHold)
                    this.Cursor = Cursors.SizeNS;
            }
        }

        /// <summary>
        /// Restores the default cursor so a resize cursor does not stay after the pointer leaves.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (this.Cursor != _defCursor)
            {
                this.Cursor = _defCursor;
            }
        }

        /// <summary>
        /// A double-click in captionPanel toggles between Maximized and Normal, but only while the
        /// window is resizable.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;

            if (fe != null)
            {
                //If OrginalSource is Panel Move Window
                if (fe.Parent is System.Windows.Controls.DockPanel
                    && ResizeMode != ResizeMode.NoResize)
                {
                    System.Windows.Controls.DockPanel dp = fe.Parent as System.Windows.Controls.DockPanel;
                    if (dp.Name == "captionPanel")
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

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling every close request keeps this window instance alive; it can still be
            // hidden.
            e.Cancel = true;
        }

    }
}
