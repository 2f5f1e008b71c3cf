using System;
using System.Threading;
using System.Windows.Threading;

using Nokia.NokiaPhotos.Data;

namespace Nokia.NokiaPhotos.Controllers
{
    public static class NPWebFeedController
    {
        private delegate void WorkDelegate();

        /// <summary>
        /// Dispatcher used for doing the work
        /// </summary>
        private static Dispatcher WorkDispatcher = null;

        /// <summary>
        /// Held in a static field so the running System.Threading.Timer stays referenced and is not
        /// garbage collected.
        /// </summary>
        private static Timer CleanUpTimer;

        /// <summary>
        /// Callback invoked by the cleanup timer
        /// </summary>
        private static TimerCallback CleanupDelegate = new TimerCallback(DeleteOldThumbnails);

        /// <summary>
        /// The timer period. Items are invalidated only after more than one minute unused, so they
        /// may be freed up to about five seconds later than that.
        /// </summary>
        private static TimeSpan CleanUpInterval = new TimeSpan(0, 0, 5); // 5 seconds

        private static void DeleteOldThumbnails(object stateInfo)
        {
            // Timer ticks run on a thread-pool thread. Work is queued to the dispatcher at
            // SystemIdle, and ticks before UsedDispatcher is set do nothing.
            if (WorkDispatcher != null)
            {
                WorkDispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new WorkDelegate(DeleteOldThumbnailsImpl));
            }
        }

        private static void DeleteOldThumbnailsImpl()
        {
            if (NPUIGlobals.Sources.HasWebFeeds() == false)
            {
                return;
            }
            TimeSpan elapsedtime;
            foreach (NPWebFeedSourceItem webfeedsourceitem in NPUIGlobals.Sources.WebFeeds.SubItems)
            {
                // The selected feed is never freed, however long it has been since LastTimeUsed.
                if (webfeedsourceitem.IsSelected == false)
                {
                    elapsedtime = System.DateTime.Now.Subtract(webfeedsourceitem.LastTimeUsed);
                    if (elapsedtime.TotalMinutes > 1)
                    {
                        webfeedsourceitem.InvalidateObjects();
                    }
                }
            }
        }

        // initializes the timer
        public static void Init()
        {
            // The first tick comes one interval after Init, then one every interval.
            CleanUpTimer = new Timer(CleanupDelegate, null, CleanUpInterval, CleanUpInterval);
        }

        /// <summary>
        /// The dispatcher used to call back the UI thread. Should be set to the Main dispatcher
        /// So that the work is done on the UI thread.
        /// </summary>
        public static System.Windows.Threading.Dispatcher UsedDispatcher
        {
            set
            {
                WorkDispatcher = value;
            }
            get
            {
                return WorkDispatcher;
            }
        }
    }
}
