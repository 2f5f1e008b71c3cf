/*
 * Forwards transfer operations and info properties to the object held in InternalObject, and
 * re-raises that object's OnEvent as the proxy's own OnEvent. Every forwarding member casts the
 * wrapped object on each call, so InternalObject must be set first. While it is null, those
 * members throw NullReferenceException, and a wrapped object that lacks the needed interface
 * causes InvalidCastException.
 */
namespace Nokia.MPlatform.MTransfer
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A plain class (no COM here) that wraps the transfer set as InternalObject. Its members are
    /// reached through IMTransfer, IMTransferInfo and IMTransferProxy, and device and progress
    /// events arrive through IMEventListener_Event.
    /// </summary>
    [ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0"), ClassInterface(ClassInterfaceType.None), Guid("40620A2A-AA07-49AA-AA81-8079C7062966"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class MTransferProxyClass : IMTransferProxy, MTransferProxy, IMEventListener_Event, IMTransfer, IMTransferInfo
    {
        private object _internal;

        public event IMEventListener_OnEventEventHandler OnEvent;

        /// <summary>
        /// The wrapped transfer. Every IMTransfer and IMTransferInfo call goes to it, and its
        /// OnEvent events are raised again from this proxy.
        /// </summary>
        public virtual object InternalObject
        {
            get { return _internal; }
            set
            {
                // Stored before the event lookup, so a wrapped object without an OnEvent event
                // still works for calls.
                _internal = value;
                // The event is found by name through reflection, so any wrapped type that exposes
                // a public OnEvent is relayed, whatever interfaces it has.
                System.Reflection.EventInfo ev = value == null ? null : value.GetType().GetEvent("OnEvent");
                // Binds the private Relay method to the event's own delegate type. CreateDelegate
                // throws if that type's signature does not match Relay's single object parameter.
                if (ev != null)
                    ev.AddEventHandler(value, Delegate.CreateDelegate(ev.EventHandlerType, this, typeof(MTransferProxyClass).GetMethod("Relay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)));
            }
        }

        private void Relay(object @event)
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // leave a null delegate to invoke.
            IMEventListener_OnEventEventHandler handler = OnEvent;
            if (handler != null)
                handler(@event);
        }

        private IMTransfer Transfer { get { return (IMTransfer)_internal; } }

        private IMTransferInfo Info { get { return (IMTransferInfo)_internal; } }

        public virtual MEnum Enum([Optional] object nFlags, [Optional] object piFilterEnum) { return Transfer.Enum(nFlags, piFilterEnum); }
        public virtual void Abort([Optional] object nFlags) { Transfer.Abort(nFlags); }
        public virtual MEnum Fetch(MEnum piItems, [Optional] object nFlags) { return Transfer.Fetch(piItems, nFlags); }
        public virtual void Delete(MEnum piItems, [Optional] object nFlags) { Transfer.Delete(piItems, nFlags); }
        public virtual bool QueryCapability(int nCapability) { return Transfer.QueryCapability(nCapability); }
        public virtual void Send(MEnum piItems, [Optional] object nFlags) { Transfer.Send(piItems, nFlags); }
        public virtual void SetItemStatus(MEnum pItems, object nStatusArray) { Transfer.SetItemStatus(pItems, nStatusArray); }

        public virtual object AcceptedTypes { get { return Info.AcceptedTypes; } }
        public virtual MItem Configuration { get { return Info.Configuration; } }
        public virtual string Name { get { return Info.Name; } }
        public virtual string Type { get { return Info.Type; } }
        public virtual string UID { get { return Info.UID; } }
        /// <summary>
        /// Write-only, and it is passed straight to the wrapped object's IMTransferInfo.
        /// </summary>
        public virtual bool AllowReceive { set { Info.AllowReceive = value; } }
    }
}
