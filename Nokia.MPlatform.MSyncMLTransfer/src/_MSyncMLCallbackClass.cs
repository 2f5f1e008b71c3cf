/*
 * Wraps a COM class so managed code can call it. None of its methods has a managed body: the
 * runtime sends each call through COM interop to the object registered under the class GUID. That
 * object is reached through four interfaces at once.
 */
namespace Nokia.MPlatform.MSyncMLTransfer
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// With no generated class interface, callers reach members through the listed interfaces.
    /// Constructing the class activates the COM object with this GUID.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("B9E14FFD-096B-4148-ADAC-93011D9CC7F9"), ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class _MSyncMLCallbackClass : _IMSyncMLCallback, _MSyncMLCallback, Nokia.MPlatform.MSyncMLServer.IMSyncMLData, Nokia.MPlatform.MSyncMLServer.IMSyncMLEvents
    {
        /// <summary>
        /// The pointer crosses as a plain pointer-sized value, with no marshaling or reference
        /// counting by the runtime.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Init(IntPtr pSyncMLCallbackIF);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int GetOutgoingObjectCount();
        /// <summary>
        /// The result arrives as a COM VARIANT and is unpacked into a managed object whose type
        /// follows the variant's contents.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern object GetOutgoingObject([In] int nIndex);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SetIncomingObjectCount([In] int nCount);
        /// <summary>
        /// The managed argument is packed into a VARIANT before crossing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int SetIncomingObject([In, MarshalAs(UnmanagedType.Struct)] object varData);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SendingToPhone([In] int index);
        /// <summary>
        /// The description is passed as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void OnError([In] int nErrorCode, [In] int nConnAPIError, [MarshalAs(UnmanagedType.BStr), In] string strDescription);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void OnOutgoingObject([In] int nIndex, [In] int nStatus);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void OnStatus([In] int nStatus);
    }
}
