#pragma warning disable 1591

namespace Nokia.MPlatform.MTranscodeServer
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// COM coclass whose members are InternalCall externs, so the runtime routes every call to the
    /// COM object behind this wrapper. Changing an attribute, a parameter type or a member's order
    /// can break binding to that object.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("28B01A0B-A3C3-4FAE-A58E-30FCEFC9104C")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfacesAttribute("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0" +
        ", Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0")]
    public class MTranscodeServiceClass : IMTranscodeService, MTranscodeService, IMEventListener_Event, IMTranscodeServiceAdmin, IMTranscodeServiceCtrl, IMTranscodeInfo {
        
        /// <summary>
        /// Dispatch IDs must match the interface the COM object exposes. Id 9 is not used, so later
        /// members keep their numbers as written.
        /// </summary>
        [DispIdAttribute(1)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  int Add([InAttribute()] [MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MTranscoder.MTranscodeItem piTCItem, [InAttribute()] int nPriority);
        
        /// <summary>
        /// Marked Optional, varMCProductCode can be left out, and the interop layer then passes a
        /// missing-value VARIANT. The product code is a VARIANT here, but the query methods take it
        /// as a BSTR.
        /// </summary>
        [DispIdAttribute(2)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  int AddFile([InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strSrcURL, [InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strDestURL, [InAttribute()] int nPriority, [InAttribute()] uint nOutFormat, [InAttribute()] [OptionalAttribute()] [MarshalAs(UnmanagedType.Struct)] object varMCProductCode);
        
        /// <summary>
        /// Takes the nId value that Add or AddFile returned.
        /// </summary>
        [DispIdAttribute(3)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  bool Remove([InAttribute()] int nId);
        
        [DispIdAttribute(4)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  int GetCount();
        
        [DispIdAttribute(5)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  int GetState();
        
        [DispIdAttribute(6)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern  string GetContent();
        
        [DispIdAttribute(7)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  int GetCurrent();
        
        /// <summary>
        /// Returns a VARIANT whose runtime type depends on the service. The out flag is set
        /// alongside it, so read it only after the call returns.
        /// </summary>
        [DispIdAttribute(8)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern  object GetOutputFormatsForFile([InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strMCProductCode, [InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strFilePath, out bool pbMustBeTranscoded);
        
        /// <summary>
        /// The eOutputFormat and eFormatInfo values are enum codes defined by the service and
        /// passed as plain ints. The boxed result's type depends on which info is asked for.
        /// </summary>
        [DispIdAttribute(10)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern  object GetOutputFormatInfo([InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strMCProductCode, [InAttribute()] int eOutputFormat, [InAttribute()] int eFormatInfo);
        
        [DispIdAttribute(11)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  int GetNext();
        
        /// <summary>
        /// Not given a DispId, so this member binds through its interface's vtable slot rather than
        /// by dispatch ID. The same holds for every member below. nFlags is Optional and a VARIANT,
        /// so it may be left out.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  void Init([InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strProfileConfigFilename, [InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strQueueSaveFilename, [InAttribute()] [OptionalAttribute()] [MarshalAs(UnmanagedType.Struct)] object nFlags);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  void Close([InAttribute()] bool bSave);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  bool SaveQueue([InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strFilename);

        /// <summary>
        /// With bAppend set to false, the loaded jobs are presumably meant to take the place of the
        /// current queue rather than join it.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  bool LoadQueue([InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strFilename, [InAttribute()] bool bAppend);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  bool Pause();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  bool Continue();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  bool Abort();

        /// <summary>
        /// Explicit implementation for the IMTranscodeInfo interface. It uses the same signature as
        /// the public GetOutputFormatsForFile, but it binds to its own interface slot.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object IMTranscodeInfo.GetOutputFormatsForFile([InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strMCProductCode, [InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strFilePath, out bool pbMustBeTranscoded);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object IMTranscodeInfo.GetOutputFormatInfo([InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strMCProductCode, [InAttribute()] int eOutputFormat, [InAttribute()] int eFormatInfo);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern  Nokia.MPlatform.MItems.MItem GetFileInfo([InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strFilePath);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public virtual extern  bool IsDRM([InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strFilePath);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern  string GetMIME([InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strFilePath);

        /// <summary>
        /// Works like GetOutputFormatsForFile, but takes an MItem interface pointer instead of a
        /// file path.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern  object GetOutputFormatsForItem([InAttribute()] [MarshalAs(UnmanagedType.BStr)] string strMCProductCode, [InAttribute()] [MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piItem, out bool pbMustBeTranscoded);
    }
}
#pragma warning restore 1591
