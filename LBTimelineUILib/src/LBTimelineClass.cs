/*
 * Runtime-callable class for the timeline COM object. Creating it with new asks COM to create the
 * coclass identified by its Guid. Each method is an extern whose body the runtime supplies,
 * forwarding the call to that object. The methods repeat ILBTimeline's signatures and DispIds, and
 * the OnEvent event exposes callbacks from the object's ILBEventListener source interface to .NET
 * handlers.
 */
namespace LBTimelineUILib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;

    /// <summary>
    /// ComSourceInterfaces names ILBEventListener as the outgoing interface, ending the name with a
    /// double null as that attribute's string form requires; FCanCreate marks the class as
    /// creatable.
    /// </summary>
    [ComImport, ComSourceInterfaces("LBTimelineUILib.ILBEventListener\0\0"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("EAC21C06-7551-4A45-B0DA-A7800241A900")]
    public class LBTimelineClass : ILBTimeline, LBTimeline, ILBEventListener_Event
    {
        /// <summary>
        /// Each method is virtual and extern with InternalCall and has no managed body, so changing
        /// a DispId or marshalling attribute here changes what reaches the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern void SetTimelineObjects([In, MarshalAs(UnmanagedType.IUnknown)] object __MIDL__ILBTimeline0000, [In] int nFlags, [In] int nViewOrder);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12)]
        public virtual extern void ClearThumbnailCache();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(30)]
        public virtual extern void CloseSelectedStacks();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x17)]
        public virtual extern void FlipItem([MarshalAs(UnmanagedType.IUnknown)] object piEnum);
        [DispId(0x1b), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern DateTime GetEndDate();
        [DispId(0x10), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GotoDate([In] DateTime newVal);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        public virtual extern void Init([In, MarshalAs(UnmanagedType.IUnknown)] object piConnInfo, [In, MarshalAs(UnmanagedType.IUnknown)] object piResourceHandler, [In, MarshalAs(UnmanagedType.IUnknown)] object piThumbManager);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x19)]
        public virtual extern bool IsDateOnTimeline([In] DateTime dt);
        [DispId(0x1d), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void OpenSelectedStacks();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern void Render();
        [DispId(0x16), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SelectStack();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x24)]
        public virtual extern void SelectStackContainingItem([In, MarshalAs(UnmanagedType.BStr)] string item);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x15)]
        public virtual extern void TopObject();
        [DispId(0x22), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateFlippedObjects([MarshalAs(UnmanagedType.IUnknown)] object piEnum);
        [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateTimelineObjects([In, MarshalAs(UnmanagedType.IUnknown)] object piUpdatedObjects, [In, MarshalAs(UnmanagedType.IUnknown)] object piAddedObjects, [In, MarshalAs(UnmanagedType.IUnknown)] object piDeletedObjects, [In] int nFlags);
        [DispId(0x1c), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int GetStackStatus();
        [DispId(0x1a), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern DateTime GetStartDate();
        /// <summary>
        /// An extern event has no managed add or remove accessors; the runtime supplies them, and
        /// handlers receive each event as the IDispatch object marshalled to object.
        /// </summary>
        public virtual extern event ILBEventListener_OnEventEventHandler OnEvent;
    }
}
