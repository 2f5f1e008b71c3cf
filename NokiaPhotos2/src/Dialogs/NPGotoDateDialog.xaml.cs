/*
 * A date-picker dialog that moves the timeline as soon as a day is picked in the calendar, without
 * waiting for the dialog to close. _isshowing is set on activation and cleared on close, and
 * closing hands activation back to the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.ClassLibrary;
using LBDomainObjectsLib;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;


namespace Nokia.NokiaPhotos.Dialogs
{
    public partial class NPGotoDateDialog : NPDialogBase
    {
        /// <summary>
        /// True from the first activation until the window closes; it is not reset when the window
        /// is only deactivated.
        /// </summary>
        private bool _isshowing = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public NPGotoDateDialog()
        {
            InitializeComponent();
            this.monthCalendar.DateSelectionChanged += new DateSelectionChangedEventHandler(OnDateSelected);
        }

        /// <summary>
        /// Overridden OnActivated override
        /// </summary>
        /// <param name="e"></param>
        protected override void OnActivated(EventArgs e)
        {
            _isshowing = true;
            base.OnActivated(e);
        }

        public bool IsShowing
        {
            get
            {
                return _isshowing;
            }
        }

        public void OnClose(object sender, RoutedEventArgs e)
        {
            _isshowing = false;
            Close();
        }

        /// <summary>
        /// Escape closes the dialog only when CancelWithEsc allows it; OnClose is called with null
        /// arguments because it ignores them.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
                // if the <esc> is pressed, the window will be closed
                if (e.Key == Key.Escape && this.CancelWithEsc)
                {
                    OnClose(null, null);
                }
        }

        public DateTime DateSelected
        {
            get
            {
                // With no selection this returns the default DateTime, midnight on 1 January of
                // year 1, rather than throwing.
                if (monthCalendar.SelectedDate != null)
                {
                    return monthCalendar.SelectedDate.Value;
                }
                return new DateTime();
            }
            set
            {
            }
        }

        private void OnDateSelected(object sender, EventArgs e)
        {
            if (monthCalendar.SelectedDate != null)
            {
                // Each change of selection jumps the timeline at once, so browsing several days
                // moves the timeline each time.
                NPUIGlobals.TimelineController.GoToDate(this.monthCalendar.SelectedDate.Value);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            _isshowing = false;
            base.OnClosed(e);

            // Runs after the base close handling so the main window becomes active again once the
            // dialog is gone.
            NPUIGlobals.MainWindow.Activate();
        }
    }
}
