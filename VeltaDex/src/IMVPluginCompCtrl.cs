/*
 * Declares a COM dual interface for a control object, so each call goes either through its vtable
 * slot or through IDispatch using the DispId shown. Each method is an InternalCall stub that the
 * runtime forwards to the COM object. Warning 1591, about public members without XML comments, is
 * turned off for these declarations.
 */
#pragma warning disable 1591

namespace VeltaDex
{
    /// <summary>
    /// The GUID is the interface ID used to query the object, and vtable slots follow declaration
    /// order, so reordering these methods sends calls to the wrong slots.
    /// </summary>
    [global::System.Runtime.InteropServices.Guid("A8B4A6D9-C6DD-4D3D-9D96-F50965457282")]
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.TypeLibType(
        global::System.Runtime.InteropServices.TypeLibTypeFlags.FDual |
        global::System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible |
        global::System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IMVPluginCompCtrl
    {
        /// <summary>
        /// hWndParent crosses as a 32-bit unsigned value.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Open([global::System.Runtime.InteropServices.In] uint hWndParent);

        [global::System.Runtime.InteropServices.DispId(2)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Close();

        /// <summary>
        /// lFileType is a plain int, and nothing here ties it to an enum.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(3)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AddVisualSource(
            [global::System.Runtime.InteropServices.In]
            [global::System.Runtime.InteropServices.MarshalAs(
                global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            string bstrFileName,
            [global::System.Runtime.InteropServices.In] int lFileType);

        [global::System.Runtime.InteropServices.DispId(4)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int GetCountOutputFile();

        /// <summary>
        /// The marshaller converts the returned BSTR to a managed string and frees it.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(5)]
        [return: global::System.Runtime.InteropServices.MarshalAs(
            global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        string GetOutputFile(
            [global::System.Runtime.InteropServices.In] int lIndex);

        /// <summary>
        /// Takes and returns nothing, so any effect stays inside the COM object.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(6)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnChangedDevice();
    }
}
