namespace Nokia.NokiaPhotos.Dialogs
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using Nokia.NokiaPhotos.Controllers;

    /// <summary>
    /// Interaction logic for NPInformationNote.xaml
    /// </summary>
    public partial class NPInformationNote : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NPInformationNote" /> class.
        /// </summary>
        public NPInformationNote()
        {
            this.InitializeComponent();
            // The note starts transparent so nothing shows before the fade-in begins.
            this.Opacity = 0;
        }

        /// <summary>
        /// This method shows a mesage box with the text given.
        /// </summary>
        /// <param name="msg">The message that need to be displayed in the box.</param>
        public static void Show(string msg)
        {
            NPInformationNote informationNote = new NPInformationNote();
            // Uses the timing set in XAML: a 0.5 s fade-in, visible until 2.5 s, faded out and
            // closed at 3 s.
            Show(informationNote, msg);
        }

        /// <summary>
        /// Displays the information box.
        /// </summary>
        /// <param name="msg">The message box.</param>
        public static void ShowModalWithoutFade(string msg)
        {
            NPInformationNote wnd = new NPInformationNote();
            // The fade-in is removed with the triggers, so the note must start fully visible.
            wnd.Opacity = 1;
            wnd.Triggers.Clear();               // Clear all Triggers, specifically Storyboard.Completed.
            wnd.Title = "NPDeleteNote";
            wnd.WndMessageTxt.Text = msg;
            wnd.ShowInTaskbar = false;
            wnd.Owner = Application.Current.MainWindow;
            // ShowDialog blocks the caller. With the triggers cleared, the note no longer closes
            // itself.
            wnd.ShowDialog();                  
        }

        /// <summary>
        /// Shows the note without fading and returns it. It never closes on its own, so the caller
        /// must close it.
        /// </summary>
        public static NPInformationNote ShowWithoutFade(string msg)
        {
            NPInformationNote wnd = new NPInformationNote();
            wnd.Opacity = 1; 
            wnd.Triggers.Clear();               // Clear all Triggers, specifically Storyboard.Completed.
            wnd.Title = "NPDeleteNote";
            wnd.WndMessageTxt.Text = msg;
            wnd.ShowInTaskbar = false;
            wnd.Owner = Application.Current.MainWindow;
            wnd.Show();
            return wnd;
        }

        /// <summary>
        /// Shows the note with specified durations.
        /// </summary>
        /// <param name="fadeInDuration">Duration of fade-in operation.</param>
        /// <param name="stayOnDuration">Duration for which the note stays.</param>
        /// <param name="fadeOutDuration">Duration of fade-out operation.</param>
        /// <param name="msg">The message that need to be displayed in the box.</param>
        private static void Show(int fadeInDuration, int stayOnDuration, int fadeOutDuration, string msg)
        {
            // Durations are in milliseconds, and the key times are cumulative. For example, 500,
            // 2000 and 500 give key times of 500, 2500 and 3000, which match the XAML.
            Show(new NPInformationNote { KeyFrm2 = { KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(fadeInDuration)) }, KeyFrm3 = { KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(fadeInDuration + stayOnDuration)) }, KeyFrm4 = { KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(fadeInDuration + stayOnDuration + fadeOutDuration)) } }, msg);
        }

        /// <summary>
        /// Show the Information note window.
        /// </summary>
        /// <param name="wnd">The information note windownote window.</param>
        /// <param name="msg">The message to be shown in the window.</param>
        private static void Show(NPInformationNote wnd, string msg)
        {
            wnd.WndMessageTxt.Text = msg;
            wnd.ShowInTaskbar = false;
            // The main window is the owner, so the note centres on it (CenterOwner in XAML).
            wnd.Owner = Application.Current.MainWindow;
            wnd.Show();
        }

        /// <summary>
        /// Closes the note once the fade-out ends, so a fading note removes itself.
        /// </summary>
        private void FadeOutAnimation_Complete(object sender, EventArgs e)
        {
            Close();
        }
    }
}
