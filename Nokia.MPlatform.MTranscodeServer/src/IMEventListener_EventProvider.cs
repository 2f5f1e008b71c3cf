/*
 * Bridges a COM object's connection-point events to .NET delegates. The constructor keeps the
 * wrapped object as a connection point container. The first add_OnEvent calls Init to look up the
 * connection point, then advises a separate sink helper for each handler and keeps the returned
 * cookie. remove_OnEvent unadvises the first helper whose delegate equals the handler. When that
 * was the last helper, it releases the point so a later add starts over. Both accessors lock on
 * the instance.
 */
namespace Nokia.MPlatform.MTranscodeServer
{
    using System;
    using System.Runtime.InteropServices.ComTypes;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Threading;

    internal sealed partial class IMEventListener_EventProvider : IMEventListener_Event, IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;

        public void Dispose()
        {
            // Runs the finalization logic directly, then suppresses the garbage collector's
            // finalizer call so it does not run a second time.
            this.Finalize();
            GC.SuppressFinalize(this);
        }

        private void Init()
        {
            IConnectionPoint point = null;
            Guid guid = new Guid(new byte[] { 0x7d, 0x40, 0xfe, 0x2a, 0x9d, 0x45, 0x68, 70, 0xaa, 0x10, 210, 0xa5, 0x67, 0x94, 30, 0x34 });
            // Looks up the connection point for the event interface identified by this GUID.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref guid, out point);
            this.m_ConnectionPoint = point;
            this.m_aEventSinkHelpers = new ArrayList();
        }

        public void add_OnEvent(IMEventListener_OnEventEventHandler handler)
        {
            object obj2;
            Monitor.Enter(obj2 = this);
            try
            {
                int num;
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                IMEventListener_SinkHelper helper = new IMEventListener_SinkHelper();
                // Advise hands back a cookie naming this subscription, which Unadvise needs later.
                this.m_ConnectionPoint.Advise(helper, out num);
                helper.m_dwCookie = num;
                helper.m_OnEventDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(obj2);
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the wrapped object is not a connection point
        /// container.
        /// </summary>
        public IMEventListener_EventProvider(object RCWToWrap)
        {
            this.m_ConnectionPointContainer = (IConnectionPointContainer) RCWToWrap;
        }

        public void remove_OnEvent(IMEventListener_OnEventEventHandler handler)
        {
            object obj2;
            Monitor.Enter(obj2 = this);
            try
            {
                int count;
                if (this.m_aEventSinkHelpers != null)
                {
                    count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    while (index < count)
                    {
                        IMEventListener_SinkHelper helper = (IMEventListener_SinkHelper) this.m_aEventSinkHelpers[index];
                        if ((helper.m_OnEventDelegate != null) && helper.m_OnEventDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // count was read before RemoveAt, so a count of 1 means the list is
                            // now empty.
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                // Clearing both fields makes the next add_OnEvent see a null point
                                // and call Init again.
                                this.m_aEventSinkHelpers = null;
                            }
                            // Only the first match is removed, so a handler added twice needs two
                            // removals.
                            break;
                        }
                        index++;
                    }
                }
            }
            finally
            {
                Monitor.Exit(obj2);
            }
        }
    }
}
