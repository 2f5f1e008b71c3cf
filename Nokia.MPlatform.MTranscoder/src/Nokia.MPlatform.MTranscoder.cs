namespace Nokia.MPlatform.MTranscoder
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Late-bound callers reach these members by their DispId numbers, so changing a number breaks
    /// those callers even when the name stays the same.
    /// </summary>
    [ComImport, TypeLibType(4288), Guid("DE293548-BF12-4DF9-9051-C2B76FAF3239")]
    public interface IMTranscodeItem
    {
        /// <summary>
        /// nFormat is a raw uint and not an EMTranscodeOutFormat. In MTranscodeItemClass.Init it is
        /// stored as given, and the optional product code is kept only if it arrives as a string.
        /// </summary>
        [DispId(1)]
        bool Init([In, MarshalAs(UnmanagedType.BStr)] string strInFile, [In, MarshalAs(UnmanagedType.BStr)] string strOutFile, [In] uint nFormat, [Optional, In, MarshalAs(UnmanagedType.Struct)] object varMCProductCode);
        [DispId(2)]
        bool SetVideoParams([In] uint nWidth, [In] uint nHeight, [In] double fFramerate, [In] uint nBitrate);
        [DispId(3)]
        bool SetAudioParams([In] uint nBitrate, [Optional, In, MarshalAs(UnmanagedType.Struct)] object nStreams);
        [DispId(4)]
        bool SetImageParams([In] uint nWidth, [In] uint nHeight);
    }

    /// <summary>
    /// This interface is declared InterfaceIsIUnknown, so calls go through the vtable in
    /// declaration order. Inserting, removing or reordering any method here shifts every later slot
    /// and makes calls land on the wrong native method.
    /// </summary>
    [ComImport, TypeLibType(0x180), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("3539A4CA-5B57-431F-8535-B1E765508994")]
    public interface IMTranscodeItemInt
    {
        bool IsInited();
        /// <summary>
        /// MTranscodeItemClass.Copy casts the argument to IMTranscodeItemInt and reads its SaveXML
        /// text. An argument that lacks this interface therefore fails with InvalidCastException.
        /// </summary>
        void Copy([In, MarshalAs(UnmanagedType.Interface)] MTranscodeItem piVal);
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetWorkTarget();
        bool SetVideoParams([In] uint nWidth, [In] uint nHeight, [In] double fFramerate, [In] uint nBitrate);
        void GetVideoParams(out uint nWidth, out uint nHeight, out double fFramerate, out uint nBitrate);
        bool SetAudioParams([In] uint nBitrate, [Optional, In, MarshalAs(UnmanagedType.Struct)] object nStreams);
        void GetAudioParams(out uint nBitrate, out uint nStreams);
        bool SetImageParams([In] uint nWidth, [In] uint nHeight);
        void GetImageParams(out uint nWidth, out uint nHeight);
        bool IsAVC();
        uint AudioStreams();
        [return: MarshalAs(UnmanagedType.BStr)]
        string SaveXML();
        bool LoadXML([In, MarshalAs(UnmanagedType.BStr)] string strXML);
        uint GetOutType();
    }

    /// <summary>
    /// The transcoder gets its job through Init with an MTranscodeItem; GetItem hands an item back.
    /// </summary>
    [ComImport, TypeLibType(4288), Guid("3DD14988-C132-4E2A-B675-D58CE3A8051B")]
    public interface IMTranscoder
    {
        [DispId(1)]
        void Init([In, MarshalAs(UnmanagedType.Interface)] MTranscodeItem piTCItem);
        [DispId(2)][return: MarshalAs(UnmanagedType.Interface)]
        MTranscodeItem GetItem();
        [DispId(3)]
        bool IsSupported();
        /// <summary>
        /// The result comes back as a plain int. EMTranscodeResult names 0, 1 and -1, which callers
        /// can compare it against.
        /// </summary>
        [DispId(4)]
        int Transcode([Optional, In, MarshalAs(UnmanagedType.Struct)] object varLowPriority);
        [DispId(5)]
        bool Pause();
        [DispId(6)]
        bool Continue();
        [DispId(7)]
        bool Abort();
        [DispId(8)]
        int GetState();
        [DispId(9)][return: MarshalAs(UnmanagedType.Interface)]
        Nokia.MPlatform.MItems.MItem GetInputFileInfo([In, MarshalAs(UnmanagedType.BStr)] string strFilePath);
        /// <summary>
        /// Both arguments are plain ints, so callers pass EMTranscodeOutFormat and
        /// EMTranscodeFormatInfo values cast to int. The result is an untyped object.
        /// </summary>
        [DispId(10)][return: MarshalAs(UnmanagedType.Struct)]
        object GetOutputFormatInfo([In] int eOutputFormat, [In] int eFormatInfo);
    }

    /// <summary>
    /// Numbering starts at 1, so a default (zero) value of this enum matches no named event.
    /// </summary>
    public enum EMTranscodeEvent
    { 
        EMTranscodeEvent_Started = 1, 
        EMTranscodeEvent_Completed = 2, 
        EMTranscodeEvent_Error = 3, 
        EMTranscodeEvent_Progress = 4, 
        EMTranscodeEvent_Paused = 5, 
        EMTranscodeEvent_Continued = 6, 
        EMTranscodeEvent_Aborted = 7
    }

    /// <summary>
    /// The second pair of names are aliases with the same values as the first pair, 0 and 1. A
    /// switch can therefore list only one name of each pair.
    /// </summary>
    public enum EMTranscodeFormatInfo
    { 
        EMTranscodeFormatInfo_SuggestedExtension = 0, 
        EMTranscodeFormatInfo_MimeMediaType = 0x1,
        EMTranscodeFormatInfoExtension = EMTranscodeFormatInfo_SuggestedExtension,
        EMTranscodeFormatInfoMimeType = EMTranscodeFormatInfo_MimeMediaType
    }

    /// <summary>
    /// Many members below are aliases that share a value. For example,
    /// EMTranscodeOutFormat_VIDEO_MC_SPECIFIC_LOW, EMTranscodeOutFormat_Video_V1_EXTRA_LOW and
    /// NPTranscodeOutVideoMin are all 6. Enum.ToString on such a value may return any one of those
    /// names, so compare by value and not by name.
    /// </summary>
    public enum EMTranscodeOutFormat
    { 
        EMTranscodeOutFormat_Unspecified = 0, 
        EMTranscodeOutFormat_MPEG4_QCIF_15_192 = 1, 
        EMTranscodeOutFormat_MPEG4_QVGA_15_384 = 2, 
        EMTranscodeOutFormat_MPEG4_QVGA_15_384_AVC = 3, 
        EMTranscodeOutFormat_MPEG4_QVGA_30_768_AVC = 4, 
        EMTranscodeOutFormat_MPEG4_VGA_15_960_AVC = 5, 
        EMTranscodeOutFormat_VIDEO_MC_SPECIFIC_LOW = 6, 
        EMTranscodeOutFormat_VIDEO_MC_SPECIFIC_MEDIUM = 7, 
        EMTranscodeOutFormat_VIDEO_MC_SPECIFIC_HIGH = 8, 
        EMTranscodeOutFormat_MPEG4 = 9, 
        EMTranscodeOutFormat_MPEG4_AVC = 10, 
        EMTranscodeOutFormat_AAC = 11, 
        EMTranscodeOutFormat_AAC_64 = 12, 
        EMTranscodeOutFormat_AAC_128 = 13, 
        EMTranscodeOutFormat_AAC_192 = 14, 
        EMTranscodeOutFormat_JPG = 15, 
        EMTranscodeOutFormat_BMP = 16, 
        EMTranscodeOutFormat_PNG = 17, 
        EMTranscodeOutFormat_GIF = 18, 
        EMTranscodeOutFormat_IMAGE_MC_SPECIFIC_LOW = 19, 
        EMTranscodeOutFormat_IMAGE_MC_SPECIFIC_MEDIUM = 20, 
        EMTranscodeOutFormat_IMAGE_MC_SPECIFIC_HIGH = 21, 
        /// <summary>
        /// The hex values continue the decimal sequence: 0x16, 0x17 and 0x18 are 22, 23 and 24,
        /// following 21.
        /// </summary>
        EMTranscodeOutFormat_AUDIO_MC_SPECIFIC_LOW = 0x16, 
        EMTranscodeOutFormat_AUDIO_MC_SPECIFIC_MEDIUM = 0x17, 
        EMTranscodeOutFormat_AUDIO_MC_SPECIFIC_HIGH = 0x18,
        EMTranscodeOutFormat_None = EMTranscodeOutFormat_Unspecified,
        EMTranscodeOutNone = EMTranscodeOutFormat_Unspecified,
        EMTranscodeOutMP4 = EMTranscodeOutFormat_MPEG4,
        EMTranscodeOutFormat_Video_V1_EXTRA_LOW = EMTranscodeOutFormat_VIDEO_MC_SPECIFIC_LOW,
        EMTranscodeOutFormat_Video_V1_MEDIUM = EMTranscodeOutFormat_VIDEO_MC_SPECIFIC_MEDIUM,
        EMTranscodeOutFormat_Video_V1_HIGH = EMTranscodeOutFormat_VIDEO_MC_SPECIFIC_HIGH,
        EMTranscodeOutFormat_Image_V2_EXTRA_LOW = EMTranscodeOutFormat_IMAGE_MC_SPECIFIC_LOW,
        EMTranscodeOutFormat_Image_V1_MEDIUM = EMTranscodeOutFormat_IMAGE_MC_SPECIFIC_MEDIUM,
        EMTranscodeOutFormat_Image_V1_HIGH = EMTranscodeOutFormat_IMAGE_MC_SPECIFIC_HIGH,
        NPTranscodeOutVideoMin = EMTranscodeOutFormat_VIDEO_MC_SPECIFIC_LOW,
        NPTranscodeOutVideoMax = EMTranscodeOutFormat_VIDEO_MC_SPECIFIC_MEDIUM,
        NPTranscodeOutHW = EMTranscodeOutFormat_VIDEO_MC_SPECIFIC_HIGH,
        NPTranscodeOutImageMin = EMTranscodeOutFormat_IMAGE_MC_SPECIFIC_LOW,
        NPTranscodeOutImageMax = EMTranscodeOutFormat_IMAGE_MC_SPECIFIC_MEDIUM,
        NPTranscodeOutLandscapeHD = EMTranscodeOutFormat_IMAGE_MC_SPECIFIC_HIGH
    }

    public enum EMTranscodeOutType
    { 
        EMTranscodeOutType_Unknown = 0, 
        EMTranscodeOutType_Video = 1, 
        EMTranscodeOutType_Audio = 2, 
        EMTranscodeOutType_Image = 3
    }

    /// <summary>
    /// The values are not in declaration order: Completed is 0, Aborted is 1 and NotSupported is
    /// negative. A check such as result &lt;= 0 would therefore lump NotSupported together with
    /// Completed.
    /// </summary>
    public enum EMTranscodeResult
    { 
        EMTranscodeResult_Aborted = 1, 
        EMTranscodeResult_Completed = 0, 
        EMTranscodeResult_NotSupported = -1
    }

    /// <summary>
    /// States start at 1, so 0 matches none of them.
    /// </summary>
    public enum EMTranscodeState
    { 
        EMTranscodeState_Uninitialized = 1, 
        EMTranscodeState_Idle = 2, 
        EMTranscodeState_Running = 3, 
        EMTranscodeState_Paused = 4
    }

    /// <summary>
    /// The delegate takes the event as an untyped object. IMEventListener_SinkHelper.OnEvent passes
    /// that object to it unchanged.
    /// </summary>
    [ComVisible(false)]
    public delegate void IMEventListener_OnEventEventHandler([In, MarshalAs(UnmanagedType.Struct)] object @event);

    [Guid("c5e8cf4f-8e29-43a3-9429-bd429d952cf3")]
    public abstract class MTranscodeConstants
    {
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_AUDIOSTREAM_COUNT = "AudioStreamCount";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_CODEC = "Codec";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_CODEC_AAC = "aac";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_CODEC_AMR = "amr";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_CODEC_AVC = "avc";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_CODEC_H263 = "h263";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_CODEC_MP3 = "mp3";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_CODEC_MPEG4 = "mpeg-4";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_CODEC_WMV3 = "WMV3";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_EVENT_PROPERTY_ERRORDESCRIPTION = "ErrorDescription";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_EVENT_PROPERTY_INFILE = "InFile";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_EVENT_PROPERTY_ITEMID = "ItemID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_EVENT_PROPERTY_OUTFILE = "OutFile";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_EVENT_PROPERTY_OUTFORMAT = "OutFormat";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_EVENT_PROPERTY_PRIORITY = "Priority";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_EVENT_PROPERTY_PROGRESSDONE = "Done";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_EVENT_PROPERTY_PROGRESSTOTAL = "Total";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_EVENT_PROPERTY_SOURCEITEM = "SourceItem";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_EVENT_PROPERTY_TIMESTAMP = "TimeStamp";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_EVENT_PROPERTY_TRANSCODEDITEM = "TranscodedItem";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_EVENT_PROPERTY_TYPE = "Type";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_NS = "http://www.nokia.com/Me2e/ns/transcode";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSCODE_VIDEOSTREAM_COUNT = "VideoStreamCount";
    }

    /// <summary>
    /// A plain class (no COM here): it holds the job for the transcoding stand-in
    /// (Nokia.MPlatform.TranscodeEngine.TranscodeJob), which the transcoder and the service run.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("3F984869-F2A6-44DA-8930-37E666E4FC5E"), TypeLibType(2)]
    public class MTranscodeItemClass : IMTranscodeItem, MTranscodeItem, IMTranscodeItemInt
    {
        /// <summary>
        /// The field stays null until Init, LoadXML or Copy assigns it. Every other member reads
        /// _job, so calling any of them earlier throws NullReferenceException.
        /// </summary>
        private Nokia.MPlatform.TranscodeEngine.TranscodeJob _job;

        /// <summary>
        /// Each call builds a new job. Video, audio and image settings made before a repeated Init
        /// are discarded.
        /// </summary>
        public virtual bool Init(string strInFile, string strOutFile, uint nFormat, [Optional] object varMCProductCode)
        {
            // The `as` cast turns an omitted, non-string or null product code into null instead of
            // throwing.
            _job = new Nokia.MPlatform.TranscodeEngine.TranscodeJob { InFile = strInFile, OutFile = strOutFile, Format = nFormat, ProductCode = varMCProductCode as string };
            return true;
        }
        /// <summary>
        /// This overwrites Width and Height, which SetImageParams also writes. The video and image
        /// sizes are one pair, and whichever setter runs last wins.
        /// </summary>
        public virtual bool SetVideoParams(uint nWidth, uint nHeight, double fFramerate, uint nBitrate)
        {
            _job.Width = nWidth; _job.Height = nHeight; _job.Framerate = fFramerate; _job.VideoBitrate = nBitrate;
            return true;
        }
        public virtual bool SetAudioParams(uint nBitrate, [Optional] object nStreams)
        {
            _job.AudioBitrate = nBitrate;
            // The stream count is applied only when the boxed value is an int or a uint. A missing
            // argument or another type, such as long or short, leaves the previous count
            // unchanged. A negative int makes Convert.ToUInt32 throw OverflowException.
            if (nStreams is int || nStreams is uint)
                _job.AudioStreams = Convert.ToUInt32(nStreams);
            return true;
        }
        /// <summary>
        /// Only the shared Width and Height change. Framerate and both bitrates keep their earlier
        /// values.
        /// </summary>
        public virtual bool SetImageParams(uint nWidth, uint nHeight)
        {
            _job.Width = nWidth; _job.Height = nHeight;
            return true;
        }
        /// <summary>
        /// This is the only member that is usable before Init, because it merely tests _job for
        /// null.
        /// </summary>
        public virtual bool IsInited() { return _job != null; }
        /// <summary>
        /// The source's job is rebuilt here through its XML text. So this item ends up holding only
        /// what SaveXML writes and LoadXML reads back, and this item's previous job is replaced.
        /// </summary>
        public virtual void Copy(MTranscodeItem piVal) { _job = Nokia.MPlatform.TranscodeEngine.TranscodeJob.LoadXML(((IMTranscodeItemInt)piVal).SaveXML()); }
        public virtual string GetWorkTarget() { return _job.OutFile; }
        /// <summary>
        /// The explicit IMTranscodeItemInt setters forward to the public virtual ones. Both
        /// interfaces thus run the same code, and an override in a derived class changes both.
        /// </summary>
        bool IMTranscodeItemInt.SetVideoParams(uint nWidth, uint nHeight, double fFramerate, uint nBitrate) { return SetVideoParams(nWidth, nHeight, fFramerate, nBitrate); }
        public virtual void GetVideoParams(out uint nWidth, out uint nHeight, out double fFramerate, out uint nBitrate)
        {
            nWidth = _job.Width; nHeight = _job.Height; fFramerate = _job.Framerate; nBitrate = _job.VideoBitrate;
        }
        bool IMTranscodeItemInt.SetAudioParams(uint nBitrate, object nStreams) { return SetAudioParams(nBitrate, nStreams); }
        public virtual void GetAudioParams(out uint nBitrate, out uint nStreams) { nBitrate = _job.AudioBitrate; nStreams = _job.AudioStreams; }
        bool IMTranscodeItemInt.SetImageParams(uint nWidth, uint nHeight) { return SetImageParams(nWidth, nHeight); }
        public virtual void GetImageParams(out uint nWidth, out uint nHeight) { nWidth = _job.Width; nHeight = _job.Height; }
        public virtual bool IsAVC() { return _job.IsAVC; }
        public virtual uint AudioStreams() { return _job.AudioStreams; }
        public virtual string SaveXML() { return _job.SaveXML(); }
        /// <summary>
        /// LoadXML always returns true, so any problem parsing the XML surfaces from
        /// TranscodeJob.LoadXML itself and not through this result.
        /// </summary>
        public virtual bool LoadXML(string strXML) { _job = Nokia.MPlatform.TranscodeEngine.TranscodeJob.LoadXML(strXML); return true; }
        public virtual uint GetOutType() { return _job.OutType; }
    }

    [TypeLibType(16), ClassInterface(ClassInterfaceType.None)]
    public sealed class IMEventListener_SinkHelper : Nokia.MPlatform.MEvent.IMEventListener
    {
        /// <summary>
        /// The cookie starts at 0 and is a public field for the code that registers this sink to
        /// set.
        /// </summary>
        public int m_dwCookie;
        public IMEventListener_OnEventEventHandler m_OnEventDelegate;

        internal IMEventListener_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnEventDelegate = null;
        }

        /// <summary>
        /// When no delegate is attached, the event is dropped silently instead of throwing.
        /// </summary>
        public void OnEvent(object a)
        {
            if (this.m_OnEventDelegate != null)
            {
                this.m_OnEventDelegate(a);
            }
        }
    }
}
