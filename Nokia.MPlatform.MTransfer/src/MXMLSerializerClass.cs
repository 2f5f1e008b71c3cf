/*
 * ComImport makes the runtime create the COM class registered under this GUID and send both extern
 * methods to that object; no method bodies exist in managed code. Save takes an MEnum and returns
 * a VARIANT, and Load takes a VARIANT and returns an MEnum.
 */
namespace Nokia.MPlatform.MTransfer
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("26114015-FDD2-4651-BB1E-05F26D564468")]
    public class MXMLSerializerClass : IMXMLSerializer, MXMLSerializer
    {
        /// <summary>
        /// DispId values are fixed dispatch identifiers, with Load as 1 and Save as 2, and
        /// late-bound callers rely on them.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern object Save([MarshalAs(UnmanagedType.Interface), In] MEnum piEnum, [Optional, In, MarshalAs(UnmanagedType.Struct)] object filterNamespaces, [Optional, MarshalAs(UnmanagedType.Struct), In] object nFlags);
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern MEnum Load([MarshalAs(UnmanagedType.Struct), In] object varXML, [Optional, In, MarshalAs(UnmanagedType.Struct)] object nFlags);
    }
}
