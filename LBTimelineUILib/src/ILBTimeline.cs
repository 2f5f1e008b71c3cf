/*
 * Managed declaration of a dual COM interface to a timeline control: callers set and update the
 * objects it shows, move to a date, query its date range and stack status, and act on selected
 * stacks. Each method carries a DispId, so late-bound callers reach the same members by number.
 * Every method is InternalCall, so calls go straight to the COM object with arguments marshalled
 * as the attributes state.
 */
namespace LBTimelineUILib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual), Guid("14B16C2D-8E89-44DB-93E5-816598EDAFB3")]
    public interface ILBTimeline
    {
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void SetTimelineObjects([In, MarshalAs(UnmanagedType.IUnknown)] object __MIDL__ILBTimeline0000, [In] int nFlags, [In] int nViewOrder);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void Init([In, MarshalAs(UnmanagedType.IUnknown)] object piConnInfo, [In, MarshalAs(UnmanagedType.IUnknown)] object piResourceHandler, [In, MarshalAs(UnmanagedType.IUnknown)] object piThumbManager);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        void Render();
        /// <summary>
        /// Updated, added and deleted objects travel as three separate IUnknown arguments, and
        /// nFlags is passed as a plain int.
        /// </summary>
        [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
        void UpdateTimelineObjects([In, MarshalAs(UnmanagedType.IUnknown)] object piUpdatedObjects, [In, MarshalAs(UnmanagedType.IUnknown)] object piAddedObjects, [In, MarshalAs(UnmanagedType.IUnknown)] object piDeletedObjects, [In] int nFlags);
        /// <summary>
        /// DateTime arguments and results in this interface use default COM marshalling, as an OLE
        /// Automation date.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10)]
        void GotoDate([In] DateTime newVal);
        [DispId(0x12), MethodImpl(MethodImplOptions.InternalCall)]
        void ClearThumbnailCache();
        [DispId(0x15), MethodImpl(MethodImplOptions.InternalCall)]
        void TopObject();
        [DispId(0x16), MethodImpl(MethodImplOptions.InternalCall)]
        void SelectStack();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x17)]
        void FlipItem([MarshalAs(UnmanagedType.IUnknown)] object piEnum);
        [DispId(0x19), MethodImpl(MethodImplOptions.InternalCall)]
        bool IsDateOnTimeline([In] DateTime dt);
        [DispId(0x1a), MethodImpl(MethodImplOptions.InternalCall)]
        DateTime GetStartDate();
        [DispId(0x1b), MethodImpl(MethodImplOptions.InternalCall)]
        DateTime GetEndDate();
        /// <summary>
        /// The stack status comes back as a bare int; the signature ties it to no enum.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x1c)]
        int GetStackStatus();
        [DispId(0x1d), MethodImpl(MethodImplOptions.InternalCall)]
        void OpenSelectedStacks();
        [DispId(30), MethodImpl(MethodImplOptions.InternalCall)]
        void CloseSelectedStacks();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x22)]
        void UpdateFlippedObjects([MarshalAs(UnmanagedType.IUnknown)] object piEnum);
        /// <summary>
        /// The item is passed as a BSTR, so a .NET null arrives as a null BSTR.
        /// </summary>
        [DispId(0x24), MethodImpl(MethodImplOptions.InternalCall)]
        void SelectStackContainingItem([In, MarshalAs(UnmanagedType.BStr)] string item);
    }
}
