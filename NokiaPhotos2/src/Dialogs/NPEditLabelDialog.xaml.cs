/*
 * Small window for editing a label's text in place. Enter closes it and keeps the typed text.
 * Escape restores the value last assigned through Text and then closes. A mouse-wheel message also
 * closes it, and so does losing keyboard focus unless a close is already underway. The closing
 * flag marks that case so the focus handler does not call Close a second time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// Interaction logic for NPEditLabelDialog.xaml
    /// </summary>
    public partial class NPEditLabelDialog : Window
    {
        /// <summary>
        /// Win32 message ID for a mouse-wheel event.
        /// </summary>
        const int WM_MOUSEWHEEL = 0x20a;

        /// <summary>
        /// Value last assigned through Text, which Escape puts back.
        /// </summary>
        string _setText = "";

        public NPEditLabelDialog()
        {
            InitializeComponent();
            tb.PreviewKeyDown += new KeyEventHandler(tb_PreviewKeyDown);
            PreviewMouseWheel += new MouseWheelEventHandler(NPEditLabelDialog_PreviewMouseWheel);

            // The static hook below has no instance, so it reaches the most recently constructed
            // dialog through this field.
            _instanse = this;
        }

        void NPEditLabelDialog_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Moves focus to the main window. If that takes keyboard focus from the dialog, the
            // lost-focus handler closes it.
            NPUIGlobals.MainWindow.Focus();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists by the time of Loaded, so the message hook can be attached
            // here.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);

            source.AddHook(WndProc);

            // Puts the caret at the end and then selects all the text, so typing replaces the
            // label.
            tb.CaretIndex = tb.Text.Length;
            tb.SelectAll();
            tb.Focus();
        }

        static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_MOUSEWHEEL:

                    // close the edit and mark the message as handled
                    _instanse.closing = true;
                    _instanse.Close();
                    handled = true;
                    break;
            }

            // Returns 1 for every message. Only a wheel message is marked handled.
            return new IntPtr(1);
        }

        public bool closing = false;
        static NPEditLabelDialog _instanse;
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!this.closing)
            {
                this.Close();
            }
        }

        private void tb_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                this.closing = true;
                this.Close();
            }

            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                // Goes through the Text setter, which rewrites _setText with the same value.
                this.Text = _setText;
                this.closing = true;
                this.Close();
            }
        }

        public string Text
        {
            get { return tb.Text; }
            // Updates the box and the restore value together.
            set { _setText = tb.Text = value; }
        }
    }
}
