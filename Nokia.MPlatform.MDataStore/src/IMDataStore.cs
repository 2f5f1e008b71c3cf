#pragma warning disable 1591

namespace Nokia.MPlatform.MDataStore
{
    using Nokia.MPlatform.MEvent;
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;

    /// <summary>
    /// Sequential values, not bits, so one value names one origin; 0 (Unknown) is what
    /// default(EMItemOrigin) holds.
    /// </summary>
    [Guid("4097FF38-A3A3-4412-8E6D-057C56EACC65")]
    public enum EMItemOrigin : int
    {
        EMItemOrigin_Unknown = 0,
        EMItemOrigin_Camera = 1,
        EMItemOrigin_Downloaded = 2,
        EMItemOrigin_SideLoaded = 3,
        EMItemOrigin_Recorded = 4,
        EMItemOrigin_PCWatchFolder = 5,
    }

    /// <summary>
    /// ComImport interfaces are bound for early calls by each member's position in declaration
    /// order, so reordering, inserting or removing members shifts every later slot and calls land
    /// on the wrong method.
    /// </summary>
    [TypeLibType((short)4288)]
    [Guid("03EA23FF-0B23-4B32-AC04-661AC7BB8549")]
    [ComImport]
    public interface IMDataStore
    {
        /// <summary>
        /// Calls made through IDispatch are routed by DispId, so each DispId must match the
        /// component's value. Ids 7 to 9, 12 and 13 are the companion-object properties.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Init([In, Optional, MarshalAs(UnmanagedType.Struct)] object strDataStorePath, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags, [In, Optional, MarshalAs(UnmanagedType.Struct)] object strApplicationName);
        /// <summary>
        /// dwFlags takes a boxed flag value; leaving it out passes Type.Missing, which the
        /// marshaler sends as the parameter-not-found VARIANT. The result comes back as an
        /// IDispatch object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Add([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags);
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Delete([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum);
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Update([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags);
        /// <summary>
        /// The schema type goes in as a BSTR, query and ordering are optional VARIANTs, and the
        /// result is typed as MEnum, so callers need no cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(5)]
        MEnum Get([In, MarshalAs(UnmanagedType.BStr)] string bstrSchemaType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varQuery, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varOrdering);
        /// <summary>
        /// Takes the same type-and-query pair as Get, without ordering, and returns a plain int.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetCount([In, MarshalAs(UnmanagedType.BStr)] string bstrItemType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varQuery);
        [DispId(7)]
        MDataStoreConfig Config { get; }
        [DispId(8)]
        MDataStoreTools Tools { get; }
        [DispId(9)]
        MDataStoreTransaction Transaction { get; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        void Cancel();
        /// <summary>
        /// Unlike Delete, which returns nothing, this accepts optional flags and returns an
        /// IDispatch object.
        /// </summary>
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Delete2([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags);
        [DispId(12)]
        MDataStoreDeleteControl DeleteControl { get; }
        [DispId(13)]
        MDataStoreSchemaInfo SchemaInfo { get; }
        /// <summary>
        /// Declared last, so it holds the last slot; members added later belong after it to keep
        /// earlier slots fixed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        void UnInit();
    }

    /// <summary>
    /// Every named bit from 0x1 to 0x800 is distinct, so values can be ORed. For example CopyFiles
    /// | FileMetadataWins is 0x2 | 0x8 = 0xA. There is no [Flags] attribute, so ToString of that
    /// combination prints "10" rather than names.
    /// </summary>
    public enum EMDataStoreAddFlags : int
    {
        EMDataStoreAddFlags_KeepOriginalFiles = 0x1,
        EMDataStoreAddFlags_CopyFiles = 0x2,
        EMDataStoreAddFlags_MoveFiles = 0x4,
        EMDataStoreAddFlags_FileMetadataWins = 0x8,
        EMDataStoreAddFlags_ValidateForcefully = 0x10,
        // Names the callers use.
        eMDataStoreDefaultFlags = 0,
        /// <summary>
        /// Aliases share their target's value, so turning a value back into a name may yield any
        /// name that shares it; compare values, not strings.
        /// </summary>
        EMDataStoreAddFlagsPreserveOriginalLocation = EMDataStoreAddFlags_KeepOriginalFiles,
        EMDataStoreAddFlagsMoveOriginal = EMDataStoreAddFlags_MoveFiles,
        EMDSAF_COPY = EMDataStoreAddFlags_CopyFiles,
        E_ADD_COPY = EMDataStoreAddFlags_CopyFiles,
        EMDSAF_MOVE = EMDataStoreAddFlags_MoveFiles,
        MDataStoreAddFlags_Move = EMDataStoreAddFlags_MoveFiles,
        /// <summary>
        /// These bits continue upward from 0x20 without reusing any lower bit.
        /// </summary>
        E_ADD_IMPORT = 0x20,
        E_ADD_DISABLE_DUPLICATE_CHECK = 0x40,
        EMDSAddFlagEventHandlerNoInterrupt = 0x80,
        EMDSAddFlagEventHandlerShowUI = 0x100,
        EMDataStoreAddFlagGenerateAsynchronous = 0x200,
        EMDataStoreAddFlag_Addlinks = 0x400,
        EMDA_CMD_ADD_WITHMETADATA = 0x800,
    }

    /// <summary>
    /// Bit values; for example SoftDelete | DeleteForcefully is 0x2 | 0x4 = 0x6.
    /// </summary>
    public enum EMDataStoreDeleteFlags : int
    {
        EMDataStoreDeleteFlags_DeleteFileIfInWatchFolder = 0x1,
        EMDataStoreDeleteFlags_SoftDelete = 0x2,
        EMDataStoreDeleteFlags_DeleteForcefully = 0x4,
    }

    /// <summary>
    /// Bit values; kFullInit is 0, meaning no bit set, and the bits from 0x400 to 0x20000 stay
    /// clear of the ten above.
    /// </summary>
    public enum EMDataStoreInitFlags : int
    {
        EMDataStoreInitFlags_RelativeFilePaths = 0x1,
        EMDataStoreInitFlags_SkipFileOperations = 0x2,
        EMDataStoreInitFlags_DisableGlobalEvents = 0x4,
        EMDataStoreInitFlags_DisableRegistration = 0x8,
        EMDataStoreInitFlags_LooseDBConnection = 0x10,
        EMDataStoreInitFlags_FavorSpeedOverRobustness = 0x20,
        EMDataStoreInitFlags_ThumbnailSupport = 0x40,
        EMDataStoreInitFlags_DesktopSearchIndexing = 0x80,
        EMDataStoreInitFlags_DisableFileWatching = 0x100,
        EMDataStoreInitFlags_EnableSoftDelete = 0x200,
        // Names the callers use.
        kFullInit = 0,
        E_MDSDBLIB_INIT_NOLINKOBJ = 0x400,
        E_MDSDBLIB_INIT_ALLOCDEFS = 0x800,
        E_MDSDBLIB_INIT_HIDENPPRIVATE = 0x1000,
        E_MDSDBLIB_INIT_NONPERSDEFS = 0x2000,
        E_MDSDBLIB_INIT_NOUPDATEOBJ = 0x4000,
        eMDataStoreInitDontInitializeNonroamingData = 0x8000,
        kNoIndexing = 0x10000,
        kReadDynamic = 0x20000,
    }

    /// <summary>
    /// Two separate bits; setting both gives 3.
    /// </summary>
    public enum EMDataStoreToolsMatchingFlags : int
    {
        EMDataStoreToolsMatchingFlags_ByPathAndFilename = 0x1,
        EMDataStoreToolsMatchingFlags_BySizeAndHash = 0x2,
    }

    /// <summary>
    /// Bit positions differ from EMDataStoreAddFlags: KeepOriginalFiles is 0x2 here but 0x1 there,
    /// and CopyFiles 0x4 versus 0x2, so a value from one enum must not be cast to the other.
    /// </summary>
    public enum EMDataStoreUpdateFlags : int
    {
        EMDataStoreUpdateFlags_IgnoreLastModifiedDate = 0x1,
        EMDataStoreUpdateFlags_KeepOriginalFiles = 0x2,
        EMDataStoreUpdateFlags_CopyFiles = 0x4,
        EMDataStoreUpdateFlags_MoveFiles = 0x8,
        EMDataStoreUpdateFlags_FileMetadataWins = 0x10,
        // Names the callers use.
        E_MDSDBLIB_UPDATE_NOLASTMODIFIED = EMDataStoreUpdateFlags_IgnoreLastModifiedDate,
        eMDataStoreUpdateFlagsIgnoreLastModTime = EMDataStoreUpdateFlags_IgnoreLastModifiedDate,
        MDataStoreUpdateMerge = 0x20,
        EMDA_CMD_UPDATE_WITHMETADATA = 0x40,
    }

    /// <summary>
    /// Kinds, not bits: values run 0 to 5, with 4 and 5 defined only through the caller names
    /// below. None equals EMAlbumType_User, which is also default(EMAlbumType).
    /// </summary>
    public enum EMAlbumType : int
    {
        EMAlbumType_User = 0,
        EMAlbumType_UserPredefined = 1,
        EMAlbumType_SystemFavourite = 2,
        EMAlbumType_SystemCamera = 3,
        // Names the callers use.
        None = EMAlbumType_User,
        ELucky = EMAlbumType_UserPredefined,
        E_MDE_ALBUM_TYPE_FAVORITES = EMAlbumType_SystemFavourite,
        EFavourites = EMAlbumType_SystemFavourite,
        EMFavorites = EMAlbumType_SystemFavourite,
        eMDAlbumTypeUserFavourites = EMAlbumType_SystemFavourite,
        ECapturedVideos = EMAlbumType_SystemCamera,
        E_MDE_ALBUM_TYPE_SYSTEM = 4,
        PrintLaterAlbum = E_MDE_ALBUM_TYPE_SYSTEM,
        eMDAlbumTypeSmart = 5,
        SmartAlbum = eMDAlbumTypeSmart,
    }

    /// <summary>
    /// The one member has value 1, so default(EMLinkType), which is 0, matches no name.
    /// </summary>
    public enum EMLinkType : int
    {
        EMLinkType_Dependent = 1,
    }

    /// <summary>
    /// Two bits; a value of 3 carries both.
    /// </summary>
    public enum EMDataStoreDeleteStatusFlags : int
    {
        EMDataStoreDeleteStatusFlags_SoftDelete = 0x1,
        EMDataStoreDeleteStatusFlags_HardDelete = 0x2,
    }

    /// <summary>
    /// Values 1 to 10 are the base kinds, and 11 to 16 exist only through the caller names below.
    /// The Add, Update and Delete aliases map to 2, 4 and 6, the completed events, not to 1, 3 and
    /// 5.
    /// </summary>
    public enum EMEventType : int
    {
        EMEventType_ItemAdding = 1,
        EMEventType_ItemAdded = 2,
        EMEventType_ItemUpdating = 3,
        EMEventType_ItemUpdated = 4,
        EMEventType_ItemDeleting = 5,
        EMEventType_ItemDeleted = 6,
        EMEventType_ClientListChanged = 7,
        EMEventType_Progress = 8,
        EMEventType_SchemaUpdated = 9,
        EMEventType_WatchFoldersSet = 10,
        // Names the callers use; the item events keep the values above.
        EMEventType_Add = EMEventType_ItemAdded,
        MDS_EVENT_ITEM_ADDED = EMEventType_ItemAdded,
        EEventItemAdded = EMEventType_ItemAdded,
        ePut = EMEventType_ItemAdded,
        EMEventType_Update = EMEventType_ItemUpdated,
        MDS_EVENT_ITEM_MODIFIED = EMEventType_ItemUpdated,
        EEventItemUpdated = EMEventType_ItemUpdated,
        EMUpdateEvent = EMEventType_ItemUpdated,
        eChange = EMEventType_ItemUpdated,
        EMEventType_Delete = EMEventType_ItemDeleted,
        MDS_EVENT_ITEM_REMOVED = EMEventType_ItemDeleted,
        EEventItemDeleted = EMEventType_ItemDeleted,
        EMDeleteEvent = EMEventType_ItemDeleted,
        EMEventType_Merge = 11,
        EMEventType_Refresh = 12,
        EMEventType_Copy = 13,
        EMEventType_Move = 14,
        EMEventType_Publish = 15,
        EEventNotifierEvent = 16,
    }

    /// <summary>
    /// Sequential kinds from 0, so default(EMCalendarType) is Appointment.
    /// </summary>
    public enum EMCalendarType : int
    {
        EMCalendarType_Appointment = 0,
        EMCalendarType_Todo = 1,
        EMCalendarType_Event = 2,
        EMCalendarType_Reminder = 3,
        EMCalendarType_Anniversary = 4,
    }

    /// <summary>
    /// With no class interface generated, COM sees the helper only through IMEventListener, and
    /// FHidden keeps it out of browsable type information.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class IMEventListener_SinkHelper : IMEventListener
    {
        /// <summary>
        /// Target of OnEvent; while it is null, incoming events are dropped.
        /// </summary>
        public IMEventListener_OnEventEventHandler m_OnEventDelegate;

        /// <summary>
        /// Connection cookie kept beside the delegate; it starts at 0 and nothing in this class
        /// changes it afterwards.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Invoked by the component per event; the VARIANT arrives as object and is handed to the
        /// delegate unchanged.
        /// </summary>
        public void OnEvent(object @event)
        {
            if (m_OnEventDelegate == null) return;
            m_OnEventDelegate(@event);
        }

        /// <summary>
        /// Internal, so only this assembly can create a sink; it starts with no delegate and cookie
        /// 0.
        /// </summary>
        internal IMEventListener_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnEventDelegate = null;
        }
    }

    /// <summary>
    /// ComVisible(false) keeps the delegate out of COM; only the sink helper invokes it.
    /// </summary>
    [ComVisible(false)]
    public delegate void IMEventListener_OnEventEventHandler([In, MarshalAs(UnmanagedType.Struct)] object @event);

    /// <summary>
    /// DispIds here do not follow declaration order: methods 2, 5, 11 and 12 come before properties
    /// 1 to 10. Late-bound calls go by id and early-bound calls by position, so both must stay as
    /// declared.
    /// </summary>
    [TypeLibType((short)4288)]
    [ComImport]
    [Guid("1EAA38EA-9CC2-49B5-80B8-7728C4295EBB")]
    public interface IMDataStoreConfig
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void ExtendSchema([In, MarshalAs(UnmanagedType.BStr)] string strClientSchemaXml);
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Analyze([In] int dwFlags);
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetWatchFolders([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum);
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MEnum GetWatchFolders();
        [DispId(1)]
        string DataStorePath { get; }
        [DispId(3)]
        int InitFlags { get; }
        /// <summary>
        /// Typed as object, so it carries whatever VARIANT the component returns or accepts; it is
        /// settable, like DisconnectTimeout.
        /// </summary>
        [DispId(4)]
        object NoStoreNamespaces { get; set; }
        [DispId(6)]
        int Cookie { get; }
        [DispId(7)]
        string DataStoreGUID { get; }
        [DispId(8)]
        string DefaultCollate { get; }
        [DispId(9)]
        int DisconnectTimeout { get; set; }
        [DispId(10)]
        int Version { get; }
        /// <summary>
        /// ItemStoragePath is an indexed property (by MIME type; "" for all types), so C# callers
        /// reach its setter as this method.
        /// </summary>
        [DispId(13)]
        void set_ItemStoragePath(string bstrMimeType, string bstrPath);
    }

    /// <summary>
    /// Restore and Purge take an item or enumeration with optional flags, while RestoreAll and
    /// PurgeAll take nothing; each returns an IDispatch object.
    /// </summary>
    [Guid("4999D23B-39CE-4721-8371-095CD5AFC20A")]
    [ComImport]
    [TypeLibType((short)4288)]
    public interface IMDataStoreDeleteControl
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MEnum GetDeletedItems([In, MarshalAs(UnmanagedType.BStr)] string bstrSchemaType, [Optional, MarshalAs(UnmanagedType.Struct), In] object varQuery, [MarshalAs(UnmanagedType.Struct), Optional, In] object varOrdering);
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object Restore([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags);
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object RestoreAll();
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Purge([In, MarshalAs(UnmanagedType.IDispatch)] object piItemOrEnum, [In, Optional, MarshalAs(UnmanagedType.Struct)] object dwFlags);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object PurgeAll();
        /// <summary>
        /// Here dwFlags is not Optional, so a C# caller must pass it; only the two date bounds can
        /// be left out.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MEnum GetDeletedItemIds([In, MarshalAs(UnmanagedType.BStr)] string bstrSchemaType, [MarshalAs(UnmanagedType.Struct), In] object dwFlags, [Optional, MarshalAs(UnmanagedType.Struct), In] object FromDate, [Optional, MarshalAs(UnmanagedType.Struct), In] object ToDate);
    }

    /// <summary>
    /// One method, keyed by schema type name, that returns its results as an MEnum.
    /// </summary>
    [TypeLibType((short)4288)]
    [Guid("81BF29BE-60D0-4D2B-AADB-6E8C1B47D766")]
    [ComImport]
    public interface IMDataStoreSchemaInfo
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MEnum GetFieldProperties([In, MarshalAs(UnmanagedType.BStr)] string strSchemaType);
    }

    /// <summary>
    /// No member uses PreserveSig, so a failing HRESULT from the component is thrown as an
    /// exception rather than returned.
    /// </summary>
    [TypeLibType((short)4288)]
    [Guid("46417291-882C-4A32-BF60-4DA622C8E4BC")]
    [ComImport]
    public interface IMDataStoreTools
    {
        /// <summary>
        /// The item goes in as its typed MItem interface rather than IDispatch.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        bool IsSchemaType([In, MarshalAs(UnmanagedType.Interface)] MItem pItem, [In, MarshalAs(UnmanagedType.BStr)] string strSchemaType);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string PrettyPrintError([In, MarshalAs(UnmanagedType.BStr)] string strErrorXML);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string QueryStringEscape([In, MarshalAs(UnmanagedType.BStr)] string str);
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string FileHash([In, MarshalAs(UnmanagedType.BStr)] string strFilePath);
        /// <summary>
        /// nTimeout is optional; leaving it out sends the parameter-not-found VARIANT.
        /// </summary>
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool FlushEvents([In, Optional, MarshalAs(UnmanagedType.Struct)] object nTimeout);
        /// <summary>
        /// dwFlags here is a plain int, not a VARIANT, so it must always be passed.
        /// </summary>
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        MEnum FindFileItems([In, MarshalAs(UnmanagedType.BStr)] string strFilePath, [In] int dwFlags);
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MItem ReadFileMetadata([In, MarshalAs(UnmanagedType.BStr)] string strFilePath, [In, Optional, MarshalAs(UnmanagedType.Struct)] object vFlags);
    }

    /// <summary>
    /// Three calls without arguments plus a state query, all bound by position and DispId like the
    /// other interfaces.
    /// </summary>
    [Guid("05FE25C6-468D-4661-B18D-8A2E53690C45")]
    [TypeLibType((short)4288)]
    [ComImport]
    public interface IMDataStoreTransaction
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void BeginTransaction();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void CommitTransaction();
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AbortTransaction();

        /// <summary>
        /// The state comes back through the ref argument rather than a return value, so callers
        /// pass a variable and read it after the call.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void IsInTransaction(ref bool pVal);
    }
}

#pragma warning restore 1591
