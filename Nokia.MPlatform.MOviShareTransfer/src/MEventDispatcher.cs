namespace Nokia.MPlatform.MOviShareTransfer
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Nokia.MPlatform.MEvent;
    using Nokia.MPlatform.MItems;

    /// <summary>
    /// Dispatches events received from the listener to the client.
    /// </summary>
    [ComVisible(false)]
    internal class MEventDispatcher
    {
        public IAsyncResult m_asyncResult;
        public List<MItem> m_events = new List<MItem>();
        public OnEventDelegate m_onEvent;

        /// <summary>
        /// Initializes the event dispatcher.
        /// </summary>
        /// <param name="onEvent">
        /// Reference to the listener OnEvent method.
        /// </param>
        public void Init(
            OnEventDelegate onEvent)
        {
            m_onEvent = onEvent;
        }

        /// <summary>
        /// Will be called by the event listener to forward an event to the client.
        /// 
        /// The event will be put into an internal queue. If there isn't any pending
        /// operations the dispatching of the event is requested.
        /// </summary>
        /// <param name="objEvent">
        /// The event item to be processed and sent to the client.
        /// </param>
        public void OnEvent(
            MItem objEvent)
        {
            // If listener is not set do nothing
            if ((m_onEvent != null) && (objEvent != null))
            {
                // Add current event to the list
                lock (m_events)
                {
                    m_events.Add(objEvent);

                    // We check here if the dispatching of the event is ongoing, if not we
                    // start the dispatching
                    if (m_asyncResult == null)
                    {
                        StartDispatching();
                    }
                }
            }
        }

        /// <summary>
        /// Is called by the transfer in CancelTransfer to make sure that all events have
        /// been process by the client before returning.
        /// </summary>
        public void FlushEvents()
        {
            // Loop until:
            //   1. we have sent all events to the client and...
            //   2. there isn't any pending operation
            while (true)
            {
                lock (m_events)
                {
                    if ((m_events.Count == 0) && ((m_asyncResult == null) || (m_asyncResult.IsCompleted)))
                    {
                        break;
                    }
                }

                Thread.Sleep(100);
            }
        }

        public void StartDispatching()
        {
            MItem objEvent = null;
            lock (m_events)
            {
                if (m_events.Count > 0)
                {
                    objEvent = m_events[0];
                    m_events.RemoveAt(0);
                }

                if (objEvent != null)
                {
                    m_asyncResult = m_onEvent.BeginInvoke(objEvent, OnEventSent, this);
                }
                else
                {
                    m_asyncResult = null;
                }
            }
        }

        /// <summary>
        /// This function is called back by the framework when an asynchronous call has
        /// completed.
        /// </summary>
        /// <param name="async">
        /// This is the IAsyncResult object.
        /// </param>
        public static void OnEventSent(
            IAsyncResult async)
        {
            OnEventDelegate del = (OnEventDelegate) ((System.Runtime.Remoting.Messaging.AsyncResult) async).AsyncDelegate;
            async.AsyncWaitHandle.WaitOne();

            del.EndInvoke(async);

            MEventDispatcher dispatcher = (MEventDispatcher) ((System.Runtime.Remoting.Messaging.AsyncResult) async).
                AsyncState;

            dispatcher.StartDispatching();
        }
    }
}
