/*
 * Converts thumbnails from one data store into the thumbnail store of a main data store, and can
 * then update location contexts through the global data layer, either synchronously or on a
 * background thread. ConvertAsync creates an AsyncOperation, then runs ConvertAsyncImpl through a
 * delegate's BeginInvoke. ConvertAsyncImpl calls Convert and the location update, then posts
 * completion back to the operation's context. Convert opens the stores, reads existing thumbnails,
 * counts old ones, and has ConvertImpl copy them in batches. Every phase reports through
 * NormalizeProgressBetween, Progress and CanShowProgress, which map phases onto one 0–100 percent
 * scale. A shared cancel flag, polled between steps, ends the work early.
 */
using System;
using System.Threading;
using System.Text;
using System.ComponentModel;
using System.Collections.Generic;
using Nokia.MPlatform;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MThumbnailService;
using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.ThumbnailConverter
{
    public class ThumbConverter : IDisposable
    {
        #region Constants
        /// <summary>
        /// Matches ConvertAsyncImpl's signature so that ConvertAsync can start it with BeginInvoke
        /// on a thread-pool thread.
        /// </summary>
        private delegate void ConvertEventHandler(string npMainDSPath, string npThumbPath, string applicationName, bool bThumbConversion, bool bGeoTagConversion);
        /// <summary>
        /// Number of old thumbnails fetched and written per transaction in ConvertImpl.
        /// </summary>
        private const int BATCHCOUNT = 50;
        /// <summary>
        /// Minimum change in percent, for values strictly between 0 and 100, before CanShowProgress
        /// lets a new progress report through.
        /// </summary>
        private const double PROGRESSTRESHOLD = 0.3;
        /// <summary>
        /// Internal progress scale: NormalizeProgressBetween returns values in 0..100000, and
        /// Progress divides by this to get a percent.
        /// </summary>
        private const double PROGRESSTOTAL = 100000.0;
        #endregion

        #region Properties and fields
        /// <summary>
        /// Operation context
        /// </summary>
        private AsyncOperation _asyncOperation;
        /// <summary>
        /// Cancel ops flag
        /// </summary>
        private bool _cancelled;

        /// <summary>
        /// Set by Convert before any store is initialized, because every Init call and
        /// ConvertNPThumbToMThumb read it through AppName.
        /// </summary>
        private string _AppName = "";

        /// <summary>
        /// Guards _asyncOperation and writes to _cancelled across the caller, worker and completion
        /// threads.
        /// </summary>
        private object _asyncOperLocker = new object();

        /// <summary>
        /// For thumbnail progress
        /// </summary>
        private double _maxThumbProgress = 90.0;

        /// <summary>
        /// For geotag progress
        /// </summary>
        private double _minGeoTagProgress = 90.0;

        /// <summary>
        /// For progress calculation
        /// </summary>
        private Double _prevProgressValue;
        #endregion

        #region Events
        /// <summary>
        /// Raised on the operation's captured context once the asynchronous work ends, with the
        /// error and cancel state.
        /// </summary>
        public delegate void ConvertCompletedEventHandler(Object sender, AsyncCompletedEventArgs e);
        /// <summary>
        /// Raised for each progress report that passes CanShowProgress, with the percent as an int.
        /// </summary>
        public delegate void ProgressChangedEventHandler(ProgressChangedEventArgs e);

        public event ConvertCompletedEventHandler ConvertCompleted;
        public event ProgressChangedEventHandler ProgressChanged;
        #endregion

        #region Delegates for thread safety
        /// <summary>
        /// Posted through the AsyncOperation so that OnConversionCompleted and ReportProgress run
        /// on the context that called ConvertAsync.
        /// </summary>
        private SendOrPostCallback _onConvertCompletedDelegate;
        private SendOrPostCallback _onProgressReportDelegate;
        #endregion

        #region Implementation

        /// <summary>
        /// Only the marshalling delegates are set up here; stores are opened per conversion in
        /// Convert.
        /// </summary>
        public ThumbConverter()
        {
            InitializeDelegates();
        }

        /// <summary>
        /// Asynchornously converts npThumbDS to npMainDS
        /// </summary>
        /// <param name="npMainDSPath">Path to npMainDS</param>
        /// <param name="npThumbPath">Path to npThumbDS</param>
        /// <param name="applicationName">Application's name to connect data stores</param>
        public void ConvertAsync(string npMainDSPath, string npThumbPath, string applicationName, bool bThumbConversion, bool bGeoTagConversion)
        {
            // The check and creation sit under one lock so two concurrent calls cannot both start
            // an operation.
            lock (_asyncOperLocker)
            {
                // _asyncOperation stays non-null until OnConversionCompleted or Dispose clears it,
                // so a second call before then throws.
                if (_asyncOperation != null)
                {
                    throw new ArgumentException("Only one asynchronous operations at the time is accepted.");
                }

                // Clears a cancel left from an earlier run before new work starts.
                TaskCancelled = false;
                // The new GUID string becomes the operation's UserSuppliedState and is passed back
                // in every progress and completion event.
                _asyncOperation = AsyncOperationManager.CreateOperation(Guid.NewGuid().ToString());
            }

            var workerLauncher = new ConvertEventHandler(ConvertAsyncImpl);
            // Returns at once; the work continues on a pool thread, and its outcome arrives only
            // through ConvertCompleted.
            workerLauncher.BeginInvoke(npMainDSPath, npThumbPath, applicationName, bThumbConversion, bGeoTagConversion, null, null);
        }

        /// <summary>
        /// Converts npThumbDS to npMainDS.
        /// </summary>
        /// <param name="npMainDSPath">Path to npMainDS</param>
        /// <param name="npThumbPath">Path to npThumbDS</param>
        /// <param name="applicationName">Application's name to connect data stores</param>
        public void Convert(string npMainDSPath, string npThumbPath, string applicationName)
        {
            // Held outside the try so the finally block can see whatever was created before a
            // failure.
            IMDataStore npMainDS = null;
            MThumbnailService thumbService = null;
            IMDataStore npThumbDS = null;
            IMDataStore newThumbDS = null;
            try
            {
                // Initialize data stores
                try
                {
                    // Must precede the Init calls below, which pass AppName to the stores.
                    _AppName = applicationName;
                    npMainDS = InitializeMainDS(npMainDSPath);
                    // The thumbnail service is opened on the main store's configured path, not on
                    // npMainDSPath as passed in.
                    thumbService = InitializeThumbService(npMainDS.Config.DataStorePath);
                    npThumbDS = thumbService.GetThumbnailDS();
                    newThumbDS = InitializeNPThumbnailDS(npThumbPath);

                    // Cancellation is checked after each stage; returning early still runs the
                    // finally block and reports no error.
                    if (TaskCancelled == true)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Each stage wraps its failure in a message naming the stage, so the caller
                    // can tell which step failed.
                    throw new Exception("ThumbConverter: Initialization of convert operation failed.", ex);
                }

                // Fetch existing thumbs
                Dictionary<string /*Key*/, IMItem> existingThumbs = null;
                try
                {
                    // Builds a key-to-item map of thumbnails already in the target store;
                    // ConvertImpl uses it to decide what to skip.
                    existingThumbs = ThumbHelperMethods.GetExistingMThumbs(npThumbDS, FetchExistingThumbsProgress);

                    if (TaskCancelled == true)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("ThumbConverter: Fetching existing thumbnails failed.", ex);
                }

                // Get count of old thumbnails
                Int32 CountOfOldThumbnails = 0;
                try
                {
                    // This count bounds ConvertImpl's loop and is the total for its progress.
                    CountOfOldThumbnails = ThumbHelperMethods.GetCountOfNPThumbs(newThumbDS);

                    // Progress calculation
                    FetchOldThumbCountProgress(100, 100);

                    if (TaskCancelled == true)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("ThumbConverter: Fetching old thumbnails count failed.", ex);
                }

                // Convert thumbnails
                try
                {
                    // Progress for this stage runs from 2% up to _maxThumbProgress.
                    ConvertImpl(npMainDS, newThumbDS, npThumbDS, CountOfOldThumbnails, existingThumbs);

                    if (TaskCancelled == true)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("ThumbConverter: Converting old thumbnails failed.", ex);
                }
            }
            finally
            {
                // Cleanup
                if (npMainDS != null)
                {
                    npMainDS = null;
                }

                if (newThumbDS != null)
                {
                    newThumbDS = null;
                }

                if (npThumbDS != null)
                {
                    npThumbDS = null;
                }

                if (thumbService != null)
                {
                    thumbService = null;
                }
            }
        }

        /// <summary>
        /// Cancels the thumbnail conversion task
        /// </summary>
        public void CancelAsync()
        {
            // Stops a running location-context update as well, because the flag below is only
            // polled by this class's own loops.
            NPUIGlobals.DataLayer.CancelUpdateLocationContexts();
            TaskCancelled = true;
        }

        /// <summary>
        /// Writes are locked; reads are not, and the worker polls this between stages and before
        /// every item.
        /// </summary>
        private Boolean TaskCancelled
        {
            get
            {
                return _cancelled;
            }
            set
            {
                lock (_asyncOperLocker)
                {
                    _cancelled = value;
                }
            }
        }

        private String AppName
        {
            get
            {
                return _AppName;
            }
        }

        /// <summary>
        /// Both callbacks must exist before any work is posted, so the constructor calls this.
        /// </summary>
        private void InitializeDelegates()
        {
            _onConvertCompletedDelegate = new SendOrPostCallback(OnConversionCompleted);
            _onProgressReportDelegate = new SendOrPostCallback(ReportProgress);
        }

        private IMDataStore InitializeMainDS(string npMainDSPath)
        {
            IMDataStore npMainDS = new MDataStoreClass();
            // kFullInit is used for the main store, while the old thumbnail store below uses a
            // different flag set.
            npMainDS.Init(npMainDSPath, EMDataStoreInitFlags.kFullInit, AppName);
            return npMainDS;
        }

        private MThumbnailService InitializeThumbService(string npMainDSPath)
        {
            MThumbnailService thumbService = new MThumbnailServiceClass();
            thumbService.Init(npMainDSPath);
            return thumbService;
        }

        private IMDataStore InitializeNPThumbnailDS(string npThumbPath)
        {
            IMDataStore npThumbnailDS = new MDataStoreClass();
            // The flags are combined as ints because Init here takes an int bitmask.
            int dataStoreInitFlags = (int)EMDataStoreInitFlags.kReadDynamic
                                   | (int)EMDataStoreInitFlags.kNoIndexing;

            npThumbnailDS.Init(npThumbPath, dataStoreInitFlags, AppName);

            return npThumbnailDS;
        }

        /// <summary>
        /// Walks the old thumbnails in batches of BATCHCOUNT starting at offset idx, converts those
        /// that are missing or older in the target, and adds each batch's converted items in one
        /// Add call. Returns false only when cancelled.
        /// </summary>
        private Boolean ConvertImpl(IMDataStore npMainDS, IMDataStore npThumbDS, IMDataStore newThumbDS, Int32 CountOfOldThumbs, Dictionary<String, IMItem> existingThumbs)
        {
            StringBuilder sb = new StringBuilder(60);
            try
            {
                // idx is not advanced in the header; the inner finally raises it once per item in
                // the batch, even when that item fails, so the next fetch starts after every item
                // already tried.
                for (Int32 idx = 0; idx < CountOfOldThumbs; )
                {
                    var thumbs = ThumbHelperMethods.GetNextNPThumbs(npMainDS, npThumbDS, BATCHCOUNT, idx);

                    // An empty batch ends the loop early if fewer thumbnails exist than counted.
                    if (thumbs.Count == 0)
                    {
                        break;
                    }

                    if (TaskCancelled == true)
                    {
                        return false;
                    }

                    IMItem npThumb = null;
                    // Collects this batch's converted items so the target store gets them in a
                    // single Add.
                    var newThumb = new MEnumClass();

                    // Iterate backwards because throw new exception while converting thumbs would lead to thumbnail misalignment
                    // => If exception then skip n items forward, if thumbs added in wrong order then skipping could lead to missing some thumbs!
                    // Iterating backwards has it's flaws, if items are added in the meantime the order is screwed up
                    for (Int32 j = thumbs.Count - 1; j >= 0; --j)
                    {
                        try
                        {
                            if (TaskCancelled == true)
                            {
                                return false;
                            }

                            npThumb = (IMItem)thumbs[j];

                            // Rewrites the shared builder with this item's key; the dictionary
                            // lookups below read it back with ToString.
                            ThumbHelperMethods.CreateNPThumbKey(npThumb, sb);

                            bool replaceExisting = false;
                            if (existingThumbs.ContainsKey(sb.ToString()) == true)
                            {
                                // A thumbnail that already exists is converted again only if
                                // NeedsToBeReplaced says so; a key not found always gets
                                // converted.
                                replaceExisting = NeedsToBeReplaced(existingThumbs[sb.ToString()], npThumb);
                            }
                            else
                            {
                                replaceExisting = true;
                            }

                            if (replaceExisting == true)
                            {
                                var convertedMThumb = ThumbHelperMethods.ConvertNPThumbToMThumb(npThumb, AppName);

                                // A null result from the helper is skipped without an error, so
                                // that item adds nothing to the batch.
                                if (convertedMThumb != null)
                                {
                                    newThumb.Add(convertedMThumb);
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // Falls back to a generic message when the failure happened before
                            // npThumb was assigned in this batch.
                            string log = "converting a thumbnail failed.";

                            if (npThumb != null)
                            {
                                log = string.Format("Converting a thumbnail ({0}) failed.", npThumb.GUID);
                            }

                            // HANDLED EXCEPTION
                            // Catching is needed to keep one thumbnail failed conversion from leading to batch of thumbnails failing to be converted
                            NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(new Exception(log, exc));
                        }
                        finally
                        {
                            // Example: with 200 old thumbnails, the first batch moves idx from 0
                            // to 50, and progress passes 50/200 into the 2..90 phase, which is
                            // 24%.
                            ConvertingThumsProgress(++idx, CountOfOldThumbs);
                        }
                    }

                    try
                    {
                        // If this fails, the whole batch is logged and dropped, but idx has
                        // already moved past it, so the loop goes on with the next batch.
                        newThumbDS.Add(newThumb);
                    }
                    catch (Exception ex)
                    {
                        string err = "Thumbnail conversion: Transaction to new thumbnail db failed!";

                        // HANDLED EXCEPTION
                        // Nothing to do here, skipping the batch
                        NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(new Exception(err, ex));
                    }
                }
            }
            finally
            {
                // Reports the end of the phase even after a cancel, a break or an exception,
                // because done == total maps to the phase's end percent.
                ConvertingThumsProgress(CountOfOldThumbs, CountOfOldThumbs);
            }
            return true;
        }

        // Duplicate thumb erraticity is only part of the technical debt of the upgrade. In other words we need better
        // thumbnail mechanism, and (more important) a better thumbnail mechanism for backup and restore.
        private bool NeedsToBeReplaced(IMItem iMItem, IMItem oldThumb)
        {
            // Without both date properties the item is left alone: false means the existing
            // thumbnail is kept.
            bool needsToBeReplaced = false;
            if (iMItem.Properties.KeyExists("LastModifiedDate", "http://www.nokia.com/Me2e/ns/thumbnail") == true &&
                oldThumb.Properties.KeyExists("CreationDate", "http://www.nokia.com/nokiaphotos/ns/nokiaphotosthumbnail") == true)
            {
                var dateNewThumb = (DateTime)iMItem.Properties["LastModifiedDate", "http://www.nokia.com/Me2e/ns/thumbnail"];
                var dateOldThumb = (DateTime)oldThumb.Properties["CreationDate", "http://www.nokia.com/nokiaphotos/ns/nokiaphotosthumbnail"];
                // Returns true only when the existing item's LastModifiedDate is earlier than the
                // old thumbnail's CreationDate.
                needsToBeReplaced = dateNewThumb < dateOldThumb;
            }

            return needsToBeReplaced;
        }

        #region Asynchronous operation handling
        /// <summary>
        /// Runs on the context captured by ConvertAsync. It clears the operation and the cancel
        /// flag before raising ConvertCompleted, so a handler can start a new ConvertAsync.
        /// </summary>
        private void OnConversionCompleted(object operationState)
        {
            AsyncCompletedEventArgs e = operationState as AsyncCompletedEventArgs;
            lock (_asyncOperLocker)
            {
                _asyncOperation = null;
                TaskCancelled = false;
            }

            // Copied to a local so that a handler removed between the check and the call is not
            // invoked through a null field.
            ConvertCompletedEventHandler handler = this.ConvertCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Does asynchronous operations
        /// </summary>
        private void ConvertAsyncImpl(string npMainDSPath, string npThumbPath, string applicationName, bool bThumbConversion, bool bGeoTagConversion)
        {
            Exception exValue = null;

            // A CancelAsync that arrives before the thread starts skips all work, but completion
            // is still posted with cancelled set.
            if (TaskCancelled == false)
            {
                try
                {
                    // With both phases, thumbnails end at 90% and location updating starts there.
                    // With one phase, that phase gets the whole range: 2..100 for thumbnails,
                    // 0..100 for location updates.
                    if (bThumbConversion == true && bGeoTagConversion == true)
                    {
                    _maxThumbProgress = 90.0;
                    _minGeoTagProgress = 90.0;
                    }
                    else
                    {
                        _maxThumbProgress = 100.0;
                        _minGeoTagProgress = 0.0;
                    }


                    if (bThumbConversion == true)
                    {
                        Convert(npMainDSPath, npThumbPath, applicationName);
                    }

                    // Start GeoTagging process
                    if (bGeoTagConversion == true && TaskCancelled == false)
                    {
                        // The handler is attached only while UpdateLocationContexts runs, so
                        // progress from other data-layer calls does not reach this converter.
                        NPUIGlobals.DataLayer.OnProgress += new Nokia.Photos.NPProgressHandler(DataLayer_OnProgress);

                        NPUIGlobals.DataLayer.UpdateLocationContexts();

                        NPUIGlobals.DataLayer.OnProgress -= new Nokia.Photos.NPProgressHandler(DataLayer_OnProgress);
                    }
                }
                catch (Exception ex)
                {
                    exValue = ex;
                    // Detaches the handler when the update threw, because the normal detach above
                    // was skipped.
                    NPUIGlobals.DataLayer.OnProgress -= new Nokia.Photos.NPProgressHandler(DataLayer_OnProgress);
                }
            }

            lock (_asyncOperLocker)
            {
                // Dispose may have cleared the operation; then no completion is posted and
                // ConvertCompleted is never raised.
                if (_asyncOperation != null)
                {
                    // PostOperationCompleted ends the AsyncOperation and runs
                    // OnConversionCompleted on the captured context.
                    _asyncOperation.PostOperationCompleted(_onConvertCompletedDelegate, new AsyncCompletedEventArgs(exValue, TaskCancelled, _asyncOperation.UserSuppliedState));
                }
            }
        }

        private void DataLayer_OnProgress(System.Guid guidGetItems, double fProgress)
        {
            try
            {
                // fProgress is treated as a fraction of 1.0 and mapped into the location-update
                // phase.
                ConvertingGeoTagsProgress(fProgress, 1.0);
            }
            catch (Exception e)
            {
                // A failing progress handler is logged and swallowed so that it cannot abort the
                // location update that called it.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
        }
        #endregion

        #region Progress
        /// <summary>
        /// Do not call directly. Called by the AsyncOperation
        /// </summary>
        /// <param name="state"></param>
        private void ReportProgress(object state)
        {
            // Unpacks the args posted by Progress, now on the operation's context.
            ProgressChangedEventArgs e = state as ProgressChangedEventArgs;
            OnProgressChanged(e);
        }

        private void OnProgressChanged(ProgressChangedEventArgs e)
        {
            if (this.ProgressChanged != null)
            {
                this.ProgressChanged(e);
            }
        }

        private void Progress(double done, double total)
        {
            // done is on the 0..100000 scale, so 46000 over PROGRESSTOTAL gives 46 percent.
            var progress = ((double)done / (double)total) * 100;

            if (!CanShowProgress(progress))
            {
                return;
            }

            // Inside an async run, the event is posted to the captured context; a plain Convert
            // call raises it directly on the calling thread.
            if (_asyncOperation != null)
            {
                // The percent is truncated to an int, so 46.9 is reported as 46.
                ProgressChangedEventArgs e = new ProgressChangedEventArgs((int)progress, _asyncOperation.UserSuppliedState);
                _asyncOperation.Post(_onProgressReportDelegate, e);
            }
            else
            {
                OnProgressChanged(new ProgressChangedEventArgs((int)progress, null));
            }
        }

        private Boolean FetchExistingThumbsProgress(double done, double total)
        {
            double newDone = this.NormalizeProgressBetween(done, total, 0, 1);
            this.Progress(newDone, PROGRESSTOTAL);
            // Returns false once cancellation is requested, unlike the other phase callbacks,
            // which always return true.
            return !TaskCancelled;
        }
        private Boolean FetchOldThumbCountProgress(double done, double total)
        {
            double newDone = this.NormalizeProgressBetween(done, total, 1, 2);
            this.Progress(newDone, PROGRESSTOTAL);
            return true; // no need for cancel
        }
        private Boolean ConvertingThumsProgress(double done, double total)
        {
            double newDone = this.NormalizeProgressBetween(done, total, 2, this._maxThumbProgress);
            this.Progress(newDone, PROGRESSTOTAL);
            return true; // no need for cancel
        }
        private Boolean ConvertingGeoTagsProgress(double done, double total)
        {
            double newDone = this.NormalizeProgressBetween(done, total, this._minGeoTagProgress, 100);
            this.Progress(newDone, PROGRESSTOTAL);
            return true; // no need for cancel
        }

        // =========================================
        // Conversion progress is divided in 4 phases:
        // 1.) existing thumbnails are read from the database (0-1%)
        // 2.) existing npthumbnails are counted (1-2%)
        // 3.) thumbnail conversion is done (2-90%, or 2-100% without geotag conversion)
        // 4.) geotag conversion is done (90-100%, or 0-100% without thumbnail conversion)
        // =========================================
        private double NormalizeProgressBetween(double done, double total, double startPercent, double endPercent)
        {
            // Show 100% no matter what, if one doesn't get done == total at some point it will be bad
            if (done == total)
            {
                return (endPercent / 100.0) * PROGRESSTOTAL;
            }

            // Example: done 50, total 100, phase 2..90 gives actualPercent 0.5 and normalizedDelta
            // 0.88 * 100000 = 88000, so 2000 + 44000 = 46000, which Progress shows as 46%.
            double actualPercent   = done / total;
            double normalizedDelta = (endPercent - startPercent) / 100.0;

            // Negative values are nonsense
            if (normalizedDelta > 0)
            {
                normalizedDelta *= PROGRESSTOTAL;
                var   normalizedDone = (startPercent / 100.0) * PROGRESSTOTAL;
                return normalizedDone + (normalizedDelta * actualPercent);
            }

            // Fallback to the start of the phase
            return (startPercent / 100.0) * PROGRESSTOTAL;
        }

        /// <summary>
        /// Limits reports to changes of at least PROGRESSTRESHOLD percent. Exactly 0 and values of
        /// 100 or more always pass. A lower value than before resets the baseline, so the drop
        /// itself is suppressed unless it lands on 0.
        /// </summary>
        private Boolean CanShowProgress(double percent)
        {
            if (percent < _prevProgressValue)
            {
                _prevProgressValue = percent;
            }

            // Example: after 46.0 is reported, 46.2 is suppressed because the gap is under 0.3,
            // while 46.3 passes and becomes the new baseline.
            if ((percent < 100) && (percent > 0) && (Math.Abs(percent - _prevProgressValue) < ThumbConverter.PROGRESSTRESHOLD))
            {
                return false;
            }

            _prevProgressValue = percent;
            return true;
        }
        #endregion

        /// <summary>
        /// Only flags cancellation and drops references; work already running keeps going but will
        /// not post completion, because _asyncOperation is then null.
        /// </summary>
        public void Dispose()
        {
            if (_asyncOperation != null)
            {
                // Setting the flag makes the worker stop at its next cancellation check.
                TaskCancelled = true;
                _asyncOperation = null;
            }

            if (_onConvertCompletedDelegate != null)
                _onConvertCompletedDelegate = null;

            if (_onProgressReportDelegate != null)
                _onProgressReportDelegate = null;
        }
        #endregion
    }
}
