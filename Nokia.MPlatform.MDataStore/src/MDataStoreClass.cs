/*
 * Connects a COM client to a store engine opened from a folder path, and offers add, delete,
 * update, get and count calls plus helper objects made on demand. Init must run first: it opens
 * the engine, keeps the flags and attaches a private relay as the engine's listener. Every later
 * call goes through CheckedEngine, which throws until Init and again after UnInit. The relay
 * shares its handler list with the OnEvent accessors, turns each event's type property into
 * EMEventType and passes the event to every registered handler.
 */
namespace Nokia.MPlatform.MDataStore
{
    using Nokia.MPlatform.MEvent;
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using MDataStoreEngine;

    /// <summary>
    /// The store object. Each instance is a client connection to the store folder given to Init
    /// (the MDataStoreEngine stand-in does the work; clients of one folder share its items and
    /// events).
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("B09A893A-ECB0-4555-B12B-B8FBFC797FD7"), ComSourceInterfaces(typeof(IMEventListener))]
    public class MDataStoreClass : IMDataStore, MDataStore, IMEventListener_Event
    {
        /// <summary>
        /// Shared by all instances; Interlocked.Increment in the Cookie initializer gives each
        /// instance a distinct number, 1 for the first and 2 for the second, wrapping to negative
        /// after int.MaxValue.
        /// </summary>
        private static int s_nextCookie;
        /// <summary>
        /// This same list object is handed to the relay, so handlers added later through OnEvent
        /// get events without touching the engine; every access locks it.
        /// </summary>
        private readonly List<IMEventListener_SinkHelper> _sinks = new List<IMEventListener_SinkHelper>();
        private MDataStoreConfigClass _config;
        private MDataStoreToolsClass _tools;
        private MDataStoreTransactionClass _transaction;
        private MDataStoreDeleteControlClass _deleteControl;
        private MDataStoreSchemaInfoClass _schemaInfo;

        /// <summary>
        /// The same instance goes to AddListener and to RemoveListener, which lets UnInit detach
        /// exactly what Init attached.
        /// </summary>
        private readonly EventRelay _relay;
        /// <summary>
        /// Null before Init and after UnInit; read it through CheckedEngine to get the
        /// uninitialized error instead of a NullReferenceException.
        /// </summary>
        internal DataStoreEngine Engine;
        internal int InitFlags;
        internal readonly int Cookie = System.Threading.Interlocked.Increment(ref s_nextCookie);

        public MDataStoreClass()
        {
            _relay = new EventRelay(_sinks);
        }

        /// <summary>
        /// Passes the store's events to this client's sinks, with the event type as EMEventType.
        /// </summary>
        private sealed class EventRelay : IMEventListener
        {
            private readonly List<IMEventListener_SinkHelper> _sinks;

            public EventRelay(List<IMEventListener_SinkHelper> sinks)
            {
                _sinks = sinks;
            }

            public void OnEvent(object @event)
            {
                IMItem e = (IMItem)@event;
                // Rewrites the event type in place. Convert.ToInt32 accepts a boxed number or a
                // numeric string, so a stored 2 or "2" becomes (EMEventType)2, and a missing
                // (null) value becomes 0.
                e.Properties[MDataStoreConstants.EVENT_PROPERTY_EVENTTYPE, MDataStoreConstants.DATASTORE_EVENT_NS] =
                    (EMEventType)Convert.ToInt32(e.Properties[MDataStoreConstants.EVENT_PROPERTY_EVENTTYPE, MDataStoreConstants.DATASTORE_EVENT_NS]);
                IMEventListener_SinkHelper[] sinks;
                // Copies the list under the lock, so a handler may add or remove handlers while it
                // runs without changing the list being walked, and the lock is not held during the
                // calls.
                lock (_sinks)
                    sinks = _sinks.ToArray();
                // Handlers run in registration order on the thread that raised the event; an
                // exception from one stops delivery to the rest.
                foreach (IMEventListener_SinkHelper sink in sinks)
                    sink.OnEvent(e);
            }
        }

        internal DataStoreEngine CheckedEngine
        {
            get
            {
                // The COMException carries this HRESULT so that COM callers get a failure code
                // rather than a null reference.
                if (Engine == null)
                    throw new COMException("The data store is not initialized.", unchecked((int)0x8000FFFF));
                return Engine;
            }
        }

        private static bool IsMissing(object o)
        {
            // COM passes Type.Missing for an omitted optional VARIANT; null and DBNull count as
            // omitted too, so each lets the caller's default apply.
            return o == null || o == Type.Missing || o is DBNull;
        }

        [DispId(1)]
        public virtual void Init([In, Optional, MarshalAs(UnmanagedType.Struct)] object strDataStorePath, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags, [In, Optional, MarshalAs(UnmanagedType.Struct)] object strApplicationName)
        {
            // A missing path is passed on as an empty string; anything else goes through
            // Convert.ToString, so a number would be taken as its text.
            Engine = DataStoreEngine.Open(IsMissing(strDataStorePath) ? "" : Convert.ToString(strDataStorePath));
            InitFlags = IsMissing(dwFlags) ? 0 : Convert.ToInt32(dwFlags);
            // Runs only after Open succeeds, so a failing Open attaches no listener and leaves
            // Engine as it was.
            Engine.AddListener(_relay);
        }
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual object Add([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags)
        {
            // Omitted flags mean neither MoveFiles nor CopyFiles; each bit is tested on its own,
            // so passing both makes both arguments true.
            int flags = IsMissing(dwFlags) ? 0 : Convert.ToInt32(dwFlags);
            return CheckedEngine.Add(piItemOrEnum, (flags & (int)EMDataStoreAddFlags.EMDataStoreAddFlags_MoveFiles) != 0, (flags & (int)EMDataStoreAddFlags.EMDataStoreAddFlags_CopyFiles) != 0);
        }
        [DispId(3)]
        public virtual void Delete([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum)
        {
            CheckedEngine.Delete(piItemOrEnum);
        }
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual object Update([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags)
        {
            int flags = IsMissing(dwFlags) ? 0 : Convert.ToInt32(dwFlags);
            // Inverted: the engine's argument is true unless IgnoreLastModifiedDate is set, so
            // omitted flags (0) pass true and setting only that bit passes false.
            return CheckedEngine.Update(piItemOrEnum, (flags & (int)EMDataStoreUpdateFlags.EMDataStoreUpdateFlags_IgnoreLastModifiedDate) == 0);
        }
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual MEnum Get([In, MarshalAs(UnmanagedType.BStr)] string bstrSchemaType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varQuery, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varOrdering)
        {
            return CheckedEngine.Get(bstrSchemaType, varQuery, varOrdering);
        }
        [DispId(6)]
        public virtual int GetCount([In, MarshalAs(UnmanagedType.BStr)] string bstrItemType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varQuery)
        {
            return CheckedEngine.GetCount(bstrItemType, varQuery);
        }
        [DispId(7)]
        public virtual MDataStoreConfig Config
        {
            // Made on first read with Store set to this object, so it needs no SetDataStore call,
            // and later reads return the same helper; the Tools, Transaction, DeleteControl and
            // SchemaInfo getters work the same way.
            get { return _config ?? (_config = new MDataStoreConfigClass { Store = this }); }
        }
        [DispId(8)]
        public virtual MDataStoreTools Tools
        {
            get { return _tools ?? (_tools = new MDataStoreToolsClass { Store = this }); }
        }
        [DispId(9)]
        public virtual MDataStoreTransaction Transaction
        {
            get { return _transaction ?? (_transaction = new MDataStoreTransactionClass { Store = this }); }
        }
        /// <summary>
        /// Every call runs to its end before it returns, so there is nothing left to cancel.
        /// </summary>
        [DispId(10)]
        public virtual void Cancel()
        {
        }
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(11)]
        public virtual object Delete2([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags)
        {
            // Uses the same engine Delete as Delete, then returns the caller's own argument
            // object.
            CheckedEngine.Delete(piItemOrEnum);
            return piItemOrEnum;
        }
        [DispId(12)]
        public virtual MDataStoreDeleteControl DeleteControl
        {
            get { return _deleteControl ?? (_deleteControl = new MDataStoreDeleteControlClass { Store = this }); }
        }
        [DispId(13)]
        public virtual MDataStoreSchemaInfo SchemaInfo
        {
            get { return _schemaInfo ?? (_schemaInfo = new MDataStoreSchemaInfoClass { Store = this }); }
        }
        [DispId(14)]
        public virtual void UnInit()
        {
            // Returns quietly when not initialized, so UnInit may be called twice.
            if (Engine == null)
                return;
            // Detaches the relay but keeps the handler list, so a later Init attaches the relay
            // again and the same handlers resume getting events.
            Engine.RemoveListener(_relay);
            Engine = null;
        }

        /// <summary>
        /// Add, update and delete events of the store; each event is an item holding the event
        /// type and the item (MDataStoreConstants.EVENT_PROPERTY_*, DATASTORE_EVENT_NS).
        /// </summary>
        public event IMEventListener_OnEventEventHandler OnEvent
        {
            add
            {
                // Every add makes a new sink, so a handler added twice gets each event twice.
                IMEventListener_SinkHelper sink = new IMEventListener_SinkHelper();
                sink.m_OnEventDelegate = value;
                sink.m_dwCookie = Cookie;
                lock (_sinks)
                    _sinks.Add(sink);
            }
            remove
            {
                lock (_sinks)
                {
                    // Removes only the first sink whose delegate equals value, so a handler added
                    // twice needs two removes; an unknown handler is ignored.
                    IMEventListener_SinkHelper sink = _sinks.Find(x => x.m_OnEventDelegate == value);
                    if (sink == null)
                        return;
                    _sinks.Remove(sink);
                }
            }
        }
    }
}
