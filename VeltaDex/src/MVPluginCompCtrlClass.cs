/*
 * Declares the creatable COM class behind IMVPluginCompCtrl. Creating it with new makes the
 * runtime create the COM object by the class GUID, and each extern InternalCall method forwards to
 * that object instead of running managed code. ComSourceInterfaces names _IMVPluginCompCtrlEvents
 * as the outgoing event interface. ClassInterfaceType.None keeps the runtime from generating a
 * class interface, so callers reach members only through the listed interfaces.
 */
#pragma warning disable 1591

namespace VeltaDex
{
    /// <summary>
    /// This GUID is the class ID used to create the object; the source-interface string is a list
    /// of names separated by NUL and closed by a double NUL.
    /// </summary>
    [global::System.Runtime.InteropServices.Guid("34F35869-6A41-4723-820A-56837E0AB0B8")]
    [global::System.Runtime.InteropServices.ClassInterface(
        global::System.Runtime.InteropServices.ClassInterfaceType.None)]
    [global::System.Runtime.InteropServices.ComSourceInterfaces(
        "VeltaDex._IMVPluginCompCtrlEvents\0\0")]
    [global::System.Runtime.InteropServices.TypeLibType(
        global::System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate |
        global::System.Runtime.InteropServices.TypeLibTypeFlags.FControl)]
    [global::System.Runtime.InteropServices.ComImport]
    public class MVPluginCompCtrlClass :
        global::VeltaDex.IMVPluginCompCtrl,
        global::VeltaDex.MVPluginCompCtrl,
        global::VeltaDex._IMVPluginCompCtrlEvents_Event
    {
        /// <summary>
        /// Each DispId and signature matches IMVPluginCompCtrl, since both describe the same
        /// members; virtual lets a subclass override them.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Open([global::System.Runtime.InteropServices.In] uint hWndParent);

        [global::System.Runtime.InteropServices.DispId(2)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Close();

        /// <summary>
        /// bstrFileName is marshalled into a BSTR for the call, and lFileType goes as an int.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(3)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void AddVisualSource(
            [global::System.Runtime.InteropServices.In]
            [global::System.Runtime.InteropServices.MarshalAs(
                global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            string bstrFileName,
            [global::System.Runtime.InteropServices.In] int lFileType);

        [global::System.Runtime.InteropServices.DispId(4)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int GetCountOutputFile();

        [global::System.Runtime.InteropServices.DispId(5)]
        [return: global::System.Runtime.InteropServices.MarshalAs(
            global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern string GetOutputFile(
            [global::System.Runtime.InteropServices.In] int lIndex);

        [global::System.Runtime.InteropServices.DispId(6)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void OnChangedDevice();
    }
}
