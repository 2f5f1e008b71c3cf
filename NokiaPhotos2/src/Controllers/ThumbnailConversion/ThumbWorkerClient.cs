/*
 * Runs one thumbnail and geotag conversion synchronously on a BackgroundWorker thread by wrapping
 * the converter's event-based asynchronous API. Init stores the paths and flags. Work starts
 * ConvertAsync and then blocks on an AutoResetEvent in one-second slices. The ConvertCompleted
 * handler stores the completion arguments and signals that event. Between waits, Work forwards
 * cancellation from the worker to the converter, and progress events are relayed to the same
 * worker. Work then rethrows any reported error, or returns success, duration and failure in an
 * object array.
 */
using System;
using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.Controllers.ThumbnailConversion
{
    class ThumbWorkerClient : NPWorkerClient
    {
        private ThumbnailConverter.ThumbConverter _converter;
        private string _mainDBPath;
        private string _oldThumbDBPath, _applicationName;
        /// <summary>
        /// Set on the first Work call and cleared only by Dispose, so it is both the run-once guard
        /// and the target for relayed progress.
        /// </summary>
        private System.ComponentModel.BackgroundWorker _theworker;
        /// <summary>
        /// Starts unsignalled; the completion handler sets it, and the wait in Work consumes it,
        /// resetting automatically after one release.
        /// </summary>
        private System.Threading.AutoResetEvent _waitCompletion = new System.Threading.AutoResetEvent(false);
        private DateTime _started;
        /// <summary>
        /// Written by the completion handler before the event is set, so Work reads it only after
        /// the wait returns; null after the loop means the loop ended by break.
        /// </summary>
        private System.ComponentModel.AsyncCompletedEventArgs _conversionCompletedArgs;
        private bool m_bThumbConversion;
        private bool m_bGeoTagConversion;

        public ThumbWorkerClient()
        {
            _converter = new ThumbnailConverter.ThumbConverter();
            _converter.ProgressChanged += new ThumbnailConverter.ThumbConverter.ProgressChangedEventHandler(converter_ProgressChanged);
            _converter.ConvertCompleted +=new ThumbnailConverter.ThumbConverter.ConvertCompletedEventHandler(converter_ConvertCompleted);
        }

        /// <summary>
        /// Must be called before Work; the values are passed unchanged to ConvertAsync.
        /// </summary>
        public void Init(string mainDBPath, string oldThumbDBPath, string applicationName, bool bThumbConversion, bool bGeoTagConversion)
        {
            _mainDBPath = mainDBPath;
            _oldThumbDBPath = oldThumbDBPath;
            _applicationName = applicationName;
            m_bThumbConversion = bThumbConversion;
            m_bGeoTagConversion = bGeoTagConversion;
        }

        public override object Work(object param, System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e)
        {
            // A second call throws because nothing but Dispose clears _theworker.
            if (_theworker != null)
            {
                throw new ArgumentOutOfRangeException("You can start thumbnail conversion only once!");
            }

            Object[] retValues = null;
            TimeSpan durationTimeSpan = TimeSpan.MinValue;
            Exception conversionFailException = null;
            bool isLastConversionSuccessful = true;
            try
            {
                _theworker = worker;

                _conversionCompletedArgs = null;
                _started = DateTime.Now;
                _converter.ConvertAsync(_mainDBPath, _oldThumbDBPath, _applicationName, m_bThumbConversion, m_bGeoTagConversion);

                // Waits at most 1000 ms per pass so cancellation is rechecked about once a second;
                // CancelAsync is called again on every pass while cancellation stays pending,
                // until the converter signals completion.
                while (!_waitCompletion.WaitOne(1000, true))
                {
                    if (worker.CancellationPending)
                    {
                        isLastConversionSuccessful = false;
                        // _converter is null only after Dispose, and then the loop ends with no
                        // completion arguments.
                        if (_converter == null)
                        {
                            break;
                        }
                        _converter.CancelAsync();
                    }
                }

                if (_conversionCompletedArgs != null)
                {
                    if(_conversionCompletedArgs.Error != null)
                    {
                        throw _conversionCompletedArgs.Error;        
                    }

                    // A cancelled run without an error maps to e.Cancel, so the worker reports
                    // cancellation instead of a result.
                    e.Cancel = _conversionCompletedArgs.Cancelled;
                }

            }
            catch (Exception ex)
            {
                isLastConversionSuccessful = false;
                conversionFailException = new Exception("Thumbnail conversion failed.", ex);
                // Every failure, including an error taken from the completion arguments, is
                // wrapped and rethrown, so the array built in finally is returned only when no
                // exception occurs.
                throw conversionFailException;
            }
            finally
            {
                DateTime finished = DateTime.Now;
                // Measures from just before ConvertAsync to now, whether the run succeeded, was
                // cancelled or failed.
                durationTimeSpan = finished.Subtract(_started);

                retValues = new Object[3];
                retValues[0] = isLastConversionSuccessful; //if last conversion is successful
                retValues[1] = durationTimeSpan; //last conversion duration time
                retValues[2] = conversionFailException; // if not successful, exact fail reason

                _conversionCompletedArgs = null;
            }

            return retValues;
        }

        public override void Dispose()
        {
            if (_waitCompletion != null)
            {
                _waitCompletion.Close();
            }

            if (_converter != null)
            {
                // Removing a newly created delegate works because delegates compare equal by
                // target and method.
                _converter.ConvertCompleted -= new ThumbnailConverter.ThumbConverter.ConvertCompletedEventHandler(converter_ConvertCompleted);
                _converter.ProgressChanged -= new ThumbnailConverter.ThumbConverter.ProgressChangedEventHandler(converter_ProgressChanged);
                _converter.Dispose();
                _converter = null;
            }

            if (_theworker != null)
            {
                _theworker.Dispose();
                _theworker = null;
            }
            _conversionCompletedArgs = null;
        }

        /// <summary>
        /// Relays the converter's percentage to the worker and drops updates once cancellation has
        /// been requested.
        /// </summary>
        private void converter_ProgressChanged(System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (!_theworker.CancellationPending)
            {
                _theworker.ReportProgress(e.ProgressPercentage);
            }
        }

        private void converter_ConvertCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            _conversionCompletedArgs = e;

            _waitCompletion.Set();
        }
    }
}
