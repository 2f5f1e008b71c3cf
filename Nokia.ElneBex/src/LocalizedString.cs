using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using System.Threading;

namespace Nokia.ElneBex
{
    public class LocalizedString : MarkupExtension
    {
        /// <summary>
        /// A single lock guards _resManager across all initialize and get calls.
        /// </summary>
        private static object _lock = new object();
        private static ResourceManager _resManager = null;

        private string _stringId = null;

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="baseName">resource base name</param>
        public static void Initialize(string baseName)
        {
            // GetEntryAssembly can be null when there is no managed entry point, for example under
            // some hosts.
            Initialize(baseName, Assembly.GetEntryAssembly());                
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="baseName">resource base name</param>
        /// <param name="assembly">assembly</param>
        public static void Initialize(string baseName, Assembly assembly)
        {
            lock (_lock)
            {
                // Calling this again replaces the manager for all later lookups.
                _resManager = new ResourceManager(baseName, assembly);
            }
        }

        public static void Initialize(ResourceManager resourceManager)
        {
            lock (_lock)
            {
                _resManager = resourceManager;
            }
        }

        protected static ResourceManager GetResourceManager()
        {
            lock (_lock)
            {
            // Every lookup throws until one of the Initialize overloads has run.
            if (_resManager == null)
            {
                const string errMsg = "Resource manager not initialized";
                throw new InvalidOperationException(errMsg);
            }
            return _resManager;
        }
        }

        /// <summary>
        /// Gets string
        /// </summary>
        /// <param name="id">string ID</param>
        /// <returns>string</returns>
        public static string GetString(string id)
        {
            // Use language set in Application if there is one. 
            // Otherwise use language set it current thread.
            CultureInfo ci = (Application.Current == null)
                ? Thread.CurrentThread.CurrentUICulture
                : Application.Current.Dispatcher.Thread.CurrentUICulture;

            // Prefers the UI thread's culture, so lookups from worker threads match what the
            // interface shows.
            return GetString(id, ci);
        }

        public static string GetString(string id, CultureInfo culture)
        {
            try
            {
                // ResourceManager.GetString returns null for an unknown id; it throws only when no
                // resources exist for the culture or its fallbacks.
                return GetResourceManager().GetString(id, culture);
            }
            catch (MissingManifestResourceException)
            {
                string s = string.Format(CultureInfo.CurrentCulture, "String not found [{0}]", id);
                // Returns the id itself as a visible fallback; the formatted message is not used.
                return id;
            }
        }

        public LocalizedString(string stringId)
        {
            _stringId = stringId;
        }

        /// <summary>
        /// When implemented in a derived class, returns an object that is set as the value of the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">Object that can provide services for the markup extension.</param>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null result becomes an empty string so the target property never receives null.
            return GetString(_stringId) ?? "";
        }

    }
}
