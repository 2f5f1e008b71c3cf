using System.Globalization;
using System.Threading;
using System.Windows;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Applies the UI language to a thread before a window builds its content.
    /// </summary>
    public static class LocalizationHandler
    {
        /// <summary>
        /// Sets the thread's UI culture to the application's language (the culture set on the
        /// application's main thread, else the installed UI culture).
        /// </summary>
        public static void LoadLanguage(Thread thread)
        {
            CultureInfo culture = Application.Current != null ? Application.Current.Dispatcher.Thread.CurrentUICulture : CultureInfo.InstalledUICulture;
            if (!Equals(thread.CurrentUICulture, culture))
                thread.CurrentUICulture = culture;
        }
    }
}
