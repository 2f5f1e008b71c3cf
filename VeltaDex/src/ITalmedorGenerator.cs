/*
 * Declares the COM dual interface through which managed code drives the generator object: it is
 * set up with a DLL folder, a language ID and a resource DLL path, and media is added by file
 * name. Output is made either from a format, an aspect ratio and a file name, or from a settings
 * object passed as IUnknown that PopulateDefaultSettings can prepare. Preview, CleanupPreview and
 * IsPreviewDone share state inside the COM object, since the last two take no arguments. Every
 * method is an InternalCall stub forwarded to that object.
 */
#pragma warning disable 1591

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VeltaDex
{
    /// <summary>
    /// The GUID identifies the interface to QueryInterface, and vtable calls pick their slot by
    /// declaration order, so reordering or inserting methods here sends calls to the wrong slots.
    /// </summary>
    [global::System.Runtime.InteropServices.Guid("93CFE21F-B171-4517-AD1E-A9CA047BE339")]
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.TypeLibType(
        global::System.Runtime.InteropServices.TypeLibTypeFlags.FDual |
        global::System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible |
        global::System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface ITalmedorGenerator
    {
        /// <summary>
        /// dwLangID goes as a plain int, and each string path is marshalled into a BSTR for the
        /// call.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Initialise(
            [global::System.Runtime.InteropServices.In]
            [global::System.Runtime.InteropServices.MarshalAs(
                global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            string bstrTalmedorDllFolder,
            [global::System.Runtime.InteropServices.In]
            int dwLangID,
            [global::System.Runtime.InteropServices.In]
            [global::System.Runtime.InteropServices.MarshalAs(
                global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            string bstrResourceDllPath);

        [global::System.Runtime.InteropServices.DispId(2)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void DeInitialise();

        [global::System.Runtime.InteropServices.DispId(3)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AddMedia(
            [global::System.Runtime.InteropServices.In]
            [global::System.Runtime.InteropServices.MarshalAs(
                global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            string bstrFileName);

        /// <summary>
        /// The DispIds here skip numbers and run out of order, as 14 coming before 8 shows;
        /// dispatch callers use the DispId while vtable callers use the position, so both must stay
        /// as they are.
        /// </summary>
        [DispId(14)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        void SaveTalmedor(
             [In]
            ETalmedorFormat eFormat,
             [In]
            EAspectRatio EAspectRatio,
             [In]
             [MarshalAs(UnmanagedType.BStr)]
            string bstrFileName);

        [global::System.Runtime.InteropServices.DispId(8)]
        [global::System.Runtime.CompilerServices.MethodImpl(
            global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void SaveTalmedorEx([global::System.Runtime.InteropServices.In]
            [global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.IUnknown)] object pSaveSettings);

        /// <summary>
        /// SpecialName marks this method and get_FileExtensionCount as accessor-style methods,
        /// matching their get_ names.
        /// </summary>
        [SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(15)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        string get_FileExtension(
            [In]
            EMediaType eFileType,
            [In] int nIndex);

        [MethodImpl(
            MethodImplOptions.InternalCall)]
        [DispId(16)]
        [SpecialName]
        int get_FileExtensionCount(
            [In]
                EMediaType eFileType);

        [DispId(17)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        string GetFileExtension(
            [In]
                ETalmedorFormat eFormat);

        /// <summary>
        /// The settings object crosses as a raw IUnknown pointer, the same form that
        /// SaveTalmedorEx, BurnTalmedor and MakeTalmedor take.
        /// </summary>
        [DispId(18)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        void PopulateDefaultSettings(
            [In]
                ETalmedorFormat eFormat,
            [In]
            [MarshalAs(UnmanagedType.IUnknown)]
                object ppSaveSettings);

        [DispId(20)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        void ClearAll();

        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        [DispId(21)]
        string GetStyleUpgradeURL();

        [DispId(22)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        int AllowMagicSpot();

        [DispId(23)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        int AllowBurnToDvd();

        /// <summary>
        /// The result comes back through pVal, which comes before the three counts; the counts
        /// follow in photo, video, music order.
        /// </summary>
        [DispId(24)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        void TestInputLimit(
            out int pVal,
            [In]
            int iPhotos,
            [In]
            int iVideos,
            [In]
            int iMusic);

        [MethodImpl(
            MethodImplOptions.InternalCall)]
        [DispId(25)]
        void Cancel();

        [DispId(28)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        void BurnTalmedor(
            [In]
            [MarshalAs(UnmanagedType.IUnknown)]
            object pSaveSettings);

        [MethodImpl(
            MethodImplOptions.InternalCall)]
        [DispId(29)]
        void MakeTalmedor(
            [In]
            [MarshalAs(UnmanagedType.IUnknown)]
            object pSaveSettings);

        /// <summary>
        /// This DispId is large, unlike its neighbours, and dispatch callers must use it exactly as
        /// written; the string comes back through an out BSTR that the marshaller converts and
        /// frees.
        /// </summary>
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        [DispId(1610743842)]
        void LoadString(
            [In]
            int iID,
            [MarshalAs(UnmanagedType.BStr)] out string pVal);

        /// <summary>
        /// Window handles cross as 32-bit ints, and rcPlayer goes as a COM interface pointer.
        /// </summary>
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        [DispId(32)]
        void SetupPlayerWnd(
            [In] int hwndPlayer,
            [In]
            [MarshalAs(UnmanagedType.Interface)] MVRet rcPlayer,
            [In]
            int hwndDrain);

        [DispId(33)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        void SetNotifyWindow(
            [In]
            int owner,
            [In]
            int lMsg);

        [DispId(34)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        void SetupStylePreview();

        [DispId(35)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        void Preview(
            [In]
            PreviewMode eMode);

        [DispId(38)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        void CleanupPreview();

        /// <summary>
        /// Returns an int rather than a bool, with no conversion by the marshaller.
        /// </summary>
        [DispId(39)]
        [MethodImpl(
            MethodImplOptions.InternalCall)]
        int IsPreviewDone();
    }
}
