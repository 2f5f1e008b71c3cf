/*
 * Runs a caller-supplied function on a separate background thread, one run at a time per worker.
 * Start marks the worker as running and spawns a starter thread. The starter holds a lock on the
 * worker, flags any current run as cancelled, waits on the shared manual-reset handle until that
 * run signals its end, resets the handle and launches the worker thread. The worker thread clears
 * the cancel flag, calls the function with the data layer, the worker and the caller's argument,
 * then clears the running flag and sets the handle. Exceptions on either thread get extra context
 * and go to the exception helper instead of being rethrown.
 */
using System;
using System.Threading;
using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.Photos
{
    public class NPDataLayerWorker
    {
        //-----------------------------------------------------------------------
        // NPThreadStartData
        //-----------------------------------------------------------------------
        private class NPThreadStartData
        {
            /// <summary>
            /// Both threads receive this object through the single parameter of
            /// ParameterizedThreadStart. It carries the worker whose state they update and the
            /// caller's argument, which reaches the function unchanged.
            /// </summary>
            public NPDataLayerWorker m_spThis;
            public object m_objData;
            public NPThreadStartData(NPDataLayerWorker spThis, object objData)
            {
                m_spThis = spThis;
                m_objData = objData;                
            }
        };

        public NPDataLayerWorker()
        {
        }

        /// <summary>
        /// Only raises the cancel flag of a run in progress; it never blocks.
        /// </summary>
        ~NPDataLayerWorker()
        {
            Cancel(false);
        }

        public void Cancel()
        {
            Cancel(true);
        }
        /// <summary>
        /// Does nothing unless a run is marked running. Nothing here stops the thread; the function
        /// sees the request only through IsCancelled. With bWait the call blocks until the worker
        /// thread sets the handle at the end of its run.
        /// </summary>
        public void Cancel(bool bWait)
        {
            if (m_bIsRunning)
            {
                m_bIsCancelled = true;
                if (bWait)
                {
                    m_WaitHandle.WaitOne();
                }
            }
        }

        public NPDataLayerWorker(NPDataLayer spDataLayer, NPWorkerThreadImpl pFunction, string strName)
        {           
            m_Function = pFunction;
            m_spDataLayer = spDataLayer;
            m_strName = strName;
        }
        /// <summary>
        /// Exception.Data.Add throws when the key already exists. That failure and any other is
        /// swallowed, so the first value stays. Null values are not added.
        /// </summary>
        private static void AddInfo(Exception exp, string strTitle, string strData)
        {
            try
            {
                if (null != strData)
                {
                    exp.Data.Add(strTitle, strData);
                }
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// Reporting is wrapped so it never throws out of a thread procedure, where an unhandled
        /// exception would end the process.
        /// </summary>
        private static void HandleException(string strWorkerProc, NPThreadStartData startData, Exception exp)
        {
            try
            {
                AddInfo(exp, "Project", "NPDataLayer");
                AddInfo(exp, "WorkerProc", strWorkerProc);

                if (null != startData && null != startData.m_spThis)
                {
                    AddInfo(exp, "NPThreadStartData.m_spThis.m_strName", startData.m_spThis.m_strName);
                }

                NPExceptionHelper.ProcessUnhandledException(exp);
            }
            catch (Exception )
            {
            	
            }                                           
        }


        private static void StarterThreadImpl(object objData)
        {            
            NPThreadStartData startData = null;
            try
            {                
                startData = objData as NPThreadStartData;
                // Waits for the previous run to finish before the next one starts. Starters take
                // turns, and each resets the handle before the next one waits, so only one run
                // goes at a time and it is running until it ends.
                lock (startData.m_spThis)
                {
                    startData.m_spThis.Cancel(false);
                    startData.m_spThis.m_WaitHandle.WaitOne();
                    startData.m_spThis.m_WaitHandle.Reset();
                    startData.m_spThis.m_bIsRunning = true;
                }

                // now do the magic
                Thread spThreadImpl = new Thread(new ParameterizedThreadStart(WorkerThreadImpl));
                // A background thread does not keep the process alive at exit.
                spThreadImpl.Priority = ThreadPriority.BelowNormal;
                spThreadImpl.IsBackground = true;
                if (null != startData.m_spThis.m_strName)
                {
                    spThreadImpl.Name = "Worker : " + startData.m_spThis.m_strName;
                }
                // Culture-dependent formatting inside the function follows the data layer's UI
                // culture.
                spThreadImpl.CurrentCulture = startData.m_spThis.m_spDataLayer.UiCulture;
                spThreadImpl.CurrentUICulture = startData.m_spThis.m_spDataLayer.UiCulture;
                spThreadImpl.Start(objData);
            }
            catch (Exception exp)
            {
                HandleException("StarterThreadImpl", startData, exp);                
            }
        }

        private static void WorkerThreadImpl(object objData)
        {            
            NPThreadStartData startData = null;            
            try
            {                
                startData = objData as NPThreadStartData;

                // The starter has already cleared the handle, so Cancel(true) waits for this run;
                // the cancel flag is cleared here.
                startData.m_spThis.IsCancelled = false;

                try
                {
                    // The worker itself is passed, so the function can read IsCancelled during the
                    // run.
                    startData.m_spThis.m_Function(startData.m_spThis.m_spDataLayer, startData.m_spThis, startData.m_objData);
                }
                finally
                {
                    // Also when m_Function throws, so a later Cancel(true) does not block.
                    startData.m_spThis.m_bIsRunning = false;
                    startData.m_spThis.m_WaitHandle.Set();
                }
                // Reached only when the function returns without throwing; a throw goes straight
                // to the catch below and leaves HasStarted unchanged.
                startData.m_spThis.m_bHasStarted = true;        
            }
            catch (Exception exp)
            {
                HandleException("WorkerThreadImpl", startData, exp);
            }
        }

        public bool IsCancelled
        {
            get
            {
                return m_bIsCancelled;
            }
            set
            {
                m_bIsCancelled = value;
            }
        }
        public bool IsRunning
        {
            get
            {
                return m_bIsRunning;
            }
        }
        public bool HasStarted
        {
            get
            {
                return m_bHasStarted;
            }
        }
        public void Start()
        {
            Start(null);
        }
        public void Start(bool bRefresh)
        {
            Start((object)bRefresh);
        }
        /// <summary>
        /// The running flag is set before the starter thread exists, so IsRunning is true as soon
        /// as Start returns. objData reaches the function unchanged: null from Start(), and a boxed
        /// bool from Start(bool).
        /// </summary>
        public void Start(object objData)
        {
            m_bIsRunning = true;
            // Waiting for a previous run happens on this extra thread, so Start itself never
            // blocks.
            Thread spStarterThread = new Thread(new ParameterizedThreadStart(StarterThreadImpl));
            spStarterThread.Priority = ThreadPriority.BelowNormal;
            if (null != m_strName)
            {
                spStarterThread.Name = "Starter : " + m_strName;
            }
            spStarterThread.Start(new NPThreadStartData(this, objData));
        }

        private NPDataLayer m_spDataLayer;
        private NPWorkerThreadImpl m_Function;
        private string m_strName;
        private bool m_bIsCancelled;
        private bool m_bIsRunning;
        private bool m_bHasStarted;
        
        /// <summary>
        /// Starts signaled, which means no run is active, so the first starter passes WaitOne at
        /// once. It stays unsignaled from a starter's Reset until the worker thread's Set.
        /// </summary>
        private EventWaitHandle m_WaitHandle = new EventWaitHandle(true, EventResetMode.ManualReset);
    }
}
