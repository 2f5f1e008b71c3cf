/*
 * Bridges the COM connection-point event mechanism to .NET delegates. On the first subscription,
 * add_OnEvent looks up the connection point on the wrapped container, then advises a new sink
 * helper for each handler and keeps that helper in a list. remove_OnEvent finds a helper by
 * delegate equality, unadvises its cookie, and releases the connection point once the last helper
 * is gone. Both methods lock on the provider, so subscription changes cannot interleave.
 */
namespace LBTimelineUILib
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security.Permissions;
    using System.Threading;

    /// <summary>
    /// Sink object handed to the COM source. It implements ILBEventListener, forwards each OnEvent
    /// call to its delegate, and keeps the cookie that Advise returned so the subscription can
    /// later be undone.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class ILBEventListener_SinkHelper : ILBEventListener
    {
        public ILBEventListener_OnEventEventHandler m_OnEventDelegate;
        public int m_dwCookie;

        internal ILBEventListener_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnEventDelegate = null;
        }

        public void OnEvent(object piEvent)
        {
            // Calls that arrive after Advise but before add_OnEvent assigns the delegate are
            // silently dropped.
            if (this.m_OnEventDelegate != null)
            {
                this.m_OnEventDelegate(piEvent);
            }
        }
    }
    internal sealed partial class ILBEventListener_EventProvider : ILBEventListener_Event, IDisposable
    {
        private ArrayList m_aEventSinkHelpers = null;
        private IConnectionPoint m_ConnectionPoint = null;
        private IConnectionPointContainer m_ConnectionPointContainer;

        public ILBEventListener_EventProvider(object container)
        {
            // The cast throws InvalidCastException if the object does not support
            // IConnectionPointContainer.
            this.m_ConnectionPointContainer = (IConnectionPointContainer) container;
        }

        public void add_OnEvent(ILBEventListener_OnEventEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                // A null connection point means no handler is attached, either on first use or
                // after the last one was removed, so Init rebuilds both the connection point and
                // the helper list.
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                ILBEventListener_SinkHelper helper = new ILBEventListener_SinkHelper();
                int pdwCookie = 0;
                // Advise runs before the cookie and delegate are stored; if it throws, the helper
                // is never added and finally still releases the lock.
                this.m_ConnectionPoint.Advise(helper, out pdwCookie);
                helper.m_dwCookie = pdwCookie;
                helper.m_OnEventDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void Dispose()
        {
            // Invokes Finalize through reflection; Invoke dispatches virtually, so any finalizer
            // declared on this class runs, and SuppressFinalize then stops the collector from
            // running it again.
            typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
            GC.SuppressFinalize(this);
        }

        private void Init()
        {
            Guid riid = new Guid(new byte[] { 
                0x80, 0x2e, 0x94, 0xbc, 0xa2, 0x9e, 0x56, 0x45, 0xbd, 0xae, 0xe, 0xe2, 0x86, 0xbc, 4, 0xbd
             });
            IConnectionPoint ppCP = null;
            // Asks the container for the connection point of the interface ID built above; the
            // helper list is created together with it.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out ppCP);
            this.m_ConnectionPoint = ppCP;
            this.m_aEventSinkHelpers = new ArrayList();
        }

        public void remove_OnEvent(ILBEventListener_OnEventEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            ILBEventListener_SinkHelper helper = (ILBEventListener_SinkHelper) this.m_aEventSinkHelpers[index];
                            // Matching uses delegate equality, and only the first matching helper
                            // is removed, so a handler added twice needs two removals.
                            if ((helper.m_OnEventDelegate != null) && helper.m_OnEventDelegate.Equals(handler))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // count was read before RemoveAt, so a value of 1 means the list
                                // is now empty; the connection point is then released and both
                                // fields are cleared, so the next add calls Init again.
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            index++;
                        }
                        while (index < count);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }
}
