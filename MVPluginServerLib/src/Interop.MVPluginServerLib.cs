/*
 * Connects .NET event handlers to a COM object's outgoing event interface through the
 * connection-point protocol. The constructor keeps the object as a connection point container, and
 * the first add call looks up the connection point. Each add registers a fresh sink helper
 * carrying one delegate and stores the cookie returned by Advise. Each remove finds the first
 * helper holding an equal delegate and unadvises it by that cookie; if it was the last helper, the
 * connection point is released so a later add starts over. All three events share one helper list
 * and one lock on the provider instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace MVPluginServerLib
{
    internal sealed partial class _IMVGenerationServerEvents_EventProvider : _IMVGenerationServerEvents_Event, IDisposable
    {
        /// <summary>
        /// Set once by the constructor and queried again each time Init runs after the connection
        /// point has been released.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Shared by all three events, and each entry is a sink helper with one delegate set. It is
        /// null before the first add and after the last remove.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means the connection point has not been looked up yet or has already been released;
        /// the add methods test it to decide whether Init must run.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Called under the lock from the add methods only while the connection point is null, so
        /// no sinks are registered and starting a new empty list loses nothing.
        /// </summary>
        private void Init()
        {
            IConnectionPoint connectionPoint = null;
            // Identifies the outgoing interface whose connection point is requested from the
            // container.
            Guid connectionPointGuid = new Guid(new byte[] { 35, 70, 206, 218, 7, 204, 99, 78, 132, 168, 120, 234, 223, 151, 108, 222 });
            m_ConnectionPointContainer.FindConnectionPoint(ref connectionPointGuid, out connectionPoint);

            m_ConnectionPoint = connectionPoint;

            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        public void add_OnProgress(_IMVGenerationServerEvents_OnProgressEventHandler	 handler)
        {
            // Locking on the provider itself serializes every add and remove, so the lazy Init,
            // the shared list and the stored cookies stay consistent across threads.
            System.Threading.Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                    Init();
                _IMVGenerationServerEvents_SinkHelper eventSinkHelper = new _IMVGenerationServerEvents_SinkHelper();
                int cookie = 0;
                // Advise hands the helper to the COM source and returns a cookie. That cookie is
                // the only way to detach this helper later, so it is stored on the helper.
                m_ConnectionPoint.Advise(eventSinkHelper, out	cookie);
                eventSinkHelper.m_dwCookie =	cookie;

                // Only this delegate is set, so a helper added for this event never fires the
                // other two.
                eventSinkHelper.m_OnProgressDelegate	 = handler;

                // Adding the same handler twice creates two helpers and two advisory connections,
                // and each one needs its own remove.
                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        public void remove_OnProgress(_IMVGenerationServerEvents_OnProgressEventHandler	 handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                // Null when nothing has been added or the last sink was released; a remove then
                // does nothing.
                if (m_aEventSinkHelpers != null)
                {
                    // Captured before any removal, so a count of 1 means the list becomes empty
                    // once this match is removed.
                    int helperCount = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < helperCount; i++)
                    {
                        _IMVGenerationServerEvents_SinkHelper eventSinkHelper = (_IMVGenerationServerEvents_SinkHelper)m_aEventSinkHelpers[i];

                        // Delegate equality compares target and method, so a new delegate wrapping
                        // the same method on the same object still matches.
                        if (eventSinkHelper.m_OnProgressDelegate != null &&
                                eventSinkHelper.m_OnProgressDelegate.Equals(	        handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            // Detaches the sink from the COM source using the cookie that Advise
                            // returned for it.
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);

                            //If this was	   the last sink removed,	release the SCP
                            if (helperCount == 1)
                            {
                                // Drops the wrapper's reference to the connection point. Nulling
                                // both fields makes the next add call Init and obtain a new one.
                                Marshal.ReleaseComObject(m_ConnectionPoint);

                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            // Only the first matching helper is removed, and stopping here also
                            // keeps the loop from reading past the shortened list.
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same registration steps as add_OnProgress, but the helper carries an OnComplete
        /// delegate.
        /// </summary>
        public void add_OnComplete(_IMVGenerationServerEvents_OnCompleteEventHandler	 handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                    Init();
                _IMVGenerationServerEvents_SinkHelper eventSinkHelper = new _IMVGenerationServerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(eventSinkHelper, out	cookie);
                eventSinkHelper.m_dwCookie =	cookie;

                eventSinkHelper.m_OnCompleteDelegate	 = handler;

                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Matches only OnComplete delegates, so helpers registered for other events are skipped
        /// even if they wrap the same method.
        /// </summary>
        public void remove_OnComplete(_IMVGenerationServerEvents_OnCompleteEventHandler	 handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int helperCount = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < helperCount; i++)
                    {
                        _IMVGenerationServerEvents_SinkHelper eventSinkHelper = (_IMVGenerationServerEvents_SinkHelper)m_aEventSinkHelpers[i];

                        if (eventSinkHelper.m_OnCompleteDelegate != null &&
                                eventSinkHelper.m_OnCompleteDelegate.Equals(	        handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);

                            //If this was	   the last sink removed,	release the SCP
                            if (helperCount == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);

                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same registration steps as add_OnProgress, with the helper carrying a ShowMessageBox
        /// delegate.
        /// </summary>
        public void add_ShowMessageBox(_IMVGenerationServerEvents_ShowMessageBoxEventHandler	 handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                    Init();
                _IMVGenerationServerEvents_SinkHelper eventSinkHelper = new _IMVGenerationServerEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(eventSinkHelper, out	cookie);
                eventSinkHelper.m_dwCookie =	cookie;

                eventSinkHelper.m_ShowMessageBoxDelegate	 = handler;

                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Matches only ShowMessageBox delegates and otherwise follows remove_OnProgress, including
        /// the release after the last helper.
        /// </summary>
        public void remove_ShowMessageBox(_IMVGenerationServerEvents_ShowMessageBoxEventHandler	 handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int helperCount = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < helperCount; i++)
                    {
                        _IMVGenerationServerEvents_SinkHelper eventSinkHelper = (_IMVGenerationServerEvents_SinkHelper)m_aEventSinkHelpers[i];

                        if (eventSinkHelper.m_ShowMessageBoxDelegate != null &&
                                eventSinkHelper.m_ShowMessageBoxDelegate.Equals(	        handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);

                            //If this was	   the last sink removed,	release the SCP
                            if (helperCount == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);

                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the object is not a connection point container.
        /// No COM call is made until the first add.
        /// </summary>
        public _IMVGenerationServerEvents_EventProvider(Object container)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }

        public void Dispose()
        {
            // Runs the provider's Finalize cleanup now, then tells the garbage collector not to
            // run the finalizer again.
            Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
