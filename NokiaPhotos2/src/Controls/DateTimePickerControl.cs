/*
 * Wraps a WinForms MonthCalendar that fills the whole user control, exposing its chosen date
 * through SelectedDate and letting callers subscribe to the calendar's DateSelected event through
 * a method rather than a public event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Nokia.NokiaPhotos.Controls
{
    public class DateTimePickerControl : UserControl
    {
        private IContainer components = null;
        private System.Windows.Forms.MonthCalendar monthCalendar1;

        public DateTimePickerControl()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.monthCalendar1 = new System.Windows.Forms.MonthCalendar();
            base.SuspendLayout();
            this.monthCalendar1.Dock = DockStyle.Fill;
            this.monthCalendar1.Name = "monthCalendar1";
            this.monthCalendar1.TabIndex = 1;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.monthCalendar1);
            base.Name = "DateTimePickerControl";
            base.Size = new Size(0xb3, 0x9e);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Attaches the handler directly to the inner calendar, so it receives the calendar itself
        /// as sender.
        /// </summary>
        public void DateSelected(DateRangeEventHandler handler)
        {
            this.monthCalendar1.DateSelected += handler;
        }

        public DateTime SelectedDate
        {
            get
            {
                // Returns only the start of the calendar's selection, so a multi-day range reports
                // its first day.
                return this.monthCalendar1.SelectionStart;
            }
            set
            {
                this.monthCalendar1.SetDate(value);
            }
        }
    }
}
