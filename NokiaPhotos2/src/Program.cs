using System;
using System.Globalization;
using System.Threading;
using System.Runtime.CompilerServices;

using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos
{
    public class EntryPoint
    {
        // Main entry point.
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // Cache the UI culture info, which will be used later on
                CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
                // Cached before the en-US override below, so UserCultureInfo keeps the user's
                // unmodified culture.
                NPUIGlobals.UserCultureInfo = cultureInfo;

                if (cultureInfo.Name == "en-US")
                {
                    // If the culture is en-US, use a copy of it with "." as the number decimal separator on the main thread.
                    CultureInfo oCultClone = cultureInfo.Clone() as CultureInfo;
                    // The clone is writable even if the thread's culture is read-only, where
                    // setting NumberFormat would throw.
                    oCultClone.NumberFormat.NumberDecimalSeparator = ".";

                    System.Threading.Thread.CurrentThread.CurrentCulture = oCultClone;
                }

                SingleInstanceManager manager = new SingleInstanceManager();
                manager.Run(args);
            }
            catch (Exception exp)
            {
                ProcessException(exp);
            }
        }

        /// <summary>
        /// NoInlining keeps the helper call in its own method, so it is JIT-compiled only once an
        /// exception is caught.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static void ProcessException(Exception exp)
        {
            NPExceptionHelper.ProcessUnhandledException(exp);
        }
    }
}
