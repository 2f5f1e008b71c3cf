/*
 * Decides whether a media item must be transcoded before transfer, and builds the work record that
 * goes with that transcoding. A factory picks a utility from the item's schema type: images and
 * videos get a media utility, and any other type gets a utility that never transcodes. The media
 * utilities turn the user's quality setting into an output format. When transcoding applies, they
 * create an NPTranscodeItem that wraps an initialized MTranscodeItem, which targets a new file in
 * its own temporary directory. The NPTranscodeItem then carries the original item, the device
 * config, the status and the job ID for the rest of the pipeline.
 */
using System;
using System.Linq;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MTranscoder;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Mutable record for one item's transcoding. It pairs the source item and device config with
    /// the transcoder object, the chosen output format, the transcoding result, the job ID and the
    /// status.
    /// </summary>
    public class NPTranscodeItem
    {
        private IMItem _original;
        private IMItem _transcoded;
        /// <summary>
        /// Transcoder work object. CreateTrItem initializes it with the source URI, the temporary
        /// target path, the output format and the product code.
        /// </summary>
        private MTranscodeItem _trItem;
        /// <summary>
        /// The constructor does not set this, so it holds the enum's default value until assigned.
        /// </summary>
        private EMTranscodeOutFormat _trOutFormat;
        private IMItem _config;
        /// <summary>
        /// -1 means no transcoder job has been assigned yet.
        /// </summary>
        private int _trID;
        private ENPTranscodeItemStatus _status;

        /// <summary>
        /// Leaves the item, transcoder object and config null, with status Undefined and job ID -1.
        /// </summary>
        public NPTranscodeItem() : this(null, null, null) { }
        public NPTranscodeItem(IMItem item, MTranscodeItem trItem, IMItem devConfig)
        {
            _original = item;
            _trItem = trItem;
            _config = devConfig;
            _transcoded = null;
            _status = ENPTranscodeItemStatus.Undefined;
            _trID = -1;
        }

        public IMItem OriginalItem
        {
            get { return _original; }
            set { _original = value; }
        }
        public IMItem TranscodedItem
        {
            get { return _transcoded; }
            set { _transcoded = value; }
        }
        public MTranscodeItem TranscodeItem
        {
            get { return _trItem; }
            set { _trItem = value; }
        }
        public EMTranscodeOutFormat TranscodeItemOutFormat
        {
            get { return _trOutFormat; }
            set { _trOutFormat = value; }
        }
        public IMItem DeviceConfigItem
        {
            get { return _config; }
            set { _config = value; }
        }
        public int TranscodeJobID
        {
            get { return _trID; }
            set { _trID = value; }
        }
        public ENPTranscodeItemStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }
    }

    /// <summary>
    /// Shared base for the image and video utilities. Subclasses supply the quality-to-format
    /// mapping and the decision to transcode, and this class builds the item and its temporary
    /// path.
    /// </summary>
    internal abstract class NPMediaItemTranscodeItemUtility : INPTranscodeItemUtility
    {
        public abstract EMTranscodeOutFormat ConvertNPQualityToTranscodeOutFormat(NPSyncLib.UserSettingsMC mcSettings);
        public abstract EMTranscodeOutFormat ConvertNPQualityToTranscodeOutFormat(NPSyncLib.UserSettingsMC.ENPQuality quality);
        public abstract NPSyncLib.UserSettingsMC.ENPQuality ConvertTranscodeOutFormatToNPQuality(EMTranscodeOutFormat format);
        public abstract NPTranscodeItem CreateTranscodeItem(IMItem item, IMItem config, NPSyncLib.UserSettingsMC mcSettings, INPTrancodeController trHelper);

        /// <summary>
        /// Reads the source URI and the config's ProductCode. It creates a fresh temporary target
        /// path, maps the quality to a format, and returns an Initialized item that has no job yet.
        /// A subclass's ConvertNPQualityToTranscodeOutFormat decides the format.
        /// </summary>
        protected NPTranscodeItem CreateTrItem(IMItem item, IMItem config, INPTrancodeController trHelper, NPSyncLib.UserSettingsMC.ENPQuality quality)
        {
            string uri = DataStoreLib.MDataStoreUtils.GetStringProperty(item, "URI", "http://sw.nokia.com/MdE");
            string productCode = DataStoreLib.MDataStoreUtils.GetStringProperty(config, "ProductCode", "http://www.nokia.com/Me2e/ns/transfer#config");
            string tmpUri = CreateTmpUri(item, config, trHelper, quality);
            EMTranscodeOutFormat outFormat = ConvertNPQualityToTranscodeOutFormat(quality);

            MTranscodeItem trItem = new MTranscodeItemClass();
            // The transcoder takes the format as a uint, so the enum is cast.
            trItem.Init(uri, tmpUri, (uint)outFormat, productCode);

            return new NPTranscodeItem(item, trItem, config)
            {
                Status = ENPTranscodeItemStatus.Initialized,
                TranscodeItemOutFormat = outFormat,
                TranscodeJobID = -1
            };
        }

        /// <summary>
        /// Builds the target path as TempPath, then a new directory, then the source file name with
        /// a new extension. For example, a source whose file part is "a.jpg" and a helper that
        /// suggests ".mp4" give TempPath\&lt;32 hex digits&gt;\a.mp4.
        /// </summary>
        protected string CreateTmpUri(
            IMItem item,
            IMItem transfer,
            INPTrancodeController trHelper,
            NPSyncLib.UserSettingsMC.ENPQuality quality)
        {
            string originalUri = DataStoreLib.MDataStoreUtils.GetStringProperty(item, "URI", "http://sw.nokia.com/MdE");
            // Drops only the extension, because the helper's suggestion replaces it.
            string tmpFileName = System.IO.Path.GetFileNameWithoutExtension(originalUri);
            tmpFileName += trHelper.GetSuggestedFileExtension(item, transfer, quality);
            // A new GUID in "N" format, 32 hex digits with no hyphens, names a directory for each
            // call. Two sources with the same file name therefore never collide.
            string tmpDir = System.IO.Path.Combine(NPUIGlobals.TempPath, Guid.NewGuid().ToString("N"));
            // The directory is created here, so the transcoder can write into it. Each call leaves
            // a new directory on disk.
            System.IO.Directory.CreateDirectory(tmpDir);
            string tmpUri = System.IO.Path.Combine(tmpDir, tmpFileName);
            return tmpUri;
        }

        /// <summary>
        /// Reports the item's Size property as the space needed. Convert.ToInt64 turns a null
        /// property value into 0 and throws on a value it cannot convert.
        /// </summary>
        public virtual long NeededSpace(IMItem item, NPSyncLib.UserSettingsMC mcSettings)
        {
            return Convert.ToInt64(DataStoreLib.MDataStoreUtils.GetPropertyValue(item, "Size", "http://sw.nokia.com/MdE"));
        }
    }

    /// <summary>
    /// Image utility. Quality comes from ImageResizeQuality.
    /// </summary>
    internal class NPImageTranscodeItemUtility : NPMediaItemTranscodeItemUtility
    {
        public override EMTranscodeOutFormat ConvertNPQualityToTranscodeOutFormat(NPSyncLib.UserSettingsMC mcSettings)
        {
            return ConvertNPQualityToTranscodeOutFormat(mcSettings.ImageResizeQuality);
        }

        /// <summary>
        /// Maps Low to extra low, Best to high and Medium to medium. Original and any unknown value
        /// give None, meaning no transcoding.
        /// </summary>
        public override EMTranscodeOutFormat ConvertNPQualityToTranscodeOutFormat(NPSyncLib.UserSettingsMC.ENPQuality quality)
        {
            switch (quality)
            {
                case NPSyncLib.UserSettingsMC.ENPQuality.Low:
                    return EMTranscodeOutFormat.EMTranscodeOutFormat_Image_V2_EXTRA_LOW;
                case NPSyncLib.UserSettingsMC.ENPQuality.Best:
                    return EMTranscodeOutFormat.EMTranscodeOutFormat_Image_V1_HIGH;
                case NPSyncLib.UserSettingsMC.ENPQuality.Medium:
                    return EMTranscodeOutFormat.EMTranscodeOutFormat_Image_V1_MEDIUM;
                case NPSyncLib.UserSettingsMC.ENPQuality.Original:
                default:
                    return EMTranscodeOutFormat.EMTranscodeOutFormat_None;
            }
        }

        /// <summary>
        /// Inverse of the mapping above. Any format not listed, including None and the video
        /// formats, reads back as Original.
        /// </summary>
        public override NPSyncLib.UserSettingsMC.ENPQuality ConvertTranscodeOutFormatToNPQuality(EMTranscodeOutFormat format)
        {
            switch (format)
            {
                case EMTranscodeOutFormat.EMTranscodeOutFormat_Image_V2_EXTRA_LOW:
                    return NPSyncLib.UserSettingsMC.ENPQuality.Low;
                case EMTranscodeOutFormat.EMTranscodeOutFormat_Image_V1_HIGH:
                    return NPSyncLib.UserSettingsMC.ENPQuality.Best;
                case EMTranscodeOutFormat.EMTranscodeOutFormat_Image_V1_MEDIUM:
                    return NPSyncLib.UserSettingsMC.ENPQuality.Medium;
                default:
                    return NPSyncLib.UserSettingsMC.ENPQuality.Original;
            }
        }

        /// <summary>
        /// Returns null when the item has no URI, or when no transcoding is needed. A setting other
        /// than Original always transcodes at that setting.
        /// </summary>
        public override NPTranscodeItem CreateTranscodeItem(IMItem item, IMItem config, NPSyncLib.UserSettingsMC mcSettings, INPTrancodeController trHelper)
        {
            string uri = DataStoreLib.MDataStoreUtils.GetStringProperty(item, "URI", "http://sw.nokia.com/MdE");
            if (uri != null)
            {
                if (mcSettings.ImageResizeQuality != NPSyncLib.UserSettingsMC.ENPQuality.Original)
                {
                    return CreateTrItem(item, config, trHelper, mcSettings.ImageResizeQuality);
                }
                else
                    if (trHelper.MustBeTranscoded(item, config) && trHelper.IsSupportedViaTranscoding(item, config))
                    {
                        // With Original chosen, an item still gets transcoded at Low quality when
                        // the helper says it must be and that transcoding supports it. The &&
                        // means IsSupportedViaTranscoding is only asked after MustBeTranscoded
                        // returns true.
                        return CreateTrItem(item, config, trHelper, NPSyncLib.UserSettingsMC.ENPQuality.Low);
                    }
            }

            return null;
        }
    }

    /// <summary>
    /// Video counterpart of the image utility. It reads VideoQuality and uses the video formats,
    /// with the same Original and default handling.
    /// </summary>
    internal class NPVideoTranscodeItemUtility : NPMediaItemTranscodeItemUtility
    {
        public override EMTranscodeOutFormat ConvertNPQualityToTranscodeOutFormat(NPSyncLib.UserSettingsMC mcSettings)
        {
            return ConvertNPQualityToTranscodeOutFormat(mcSettings.VideoQuality);
        }

        /// <summary>
        /// Low, Best and Medium map to the video extra-low, high and medium formats. Anything else
        /// gives None.
        /// </summary>
        public override EMTranscodeOutFormat ConvertNPQualityToTranscodeOutFormat(NPSyncLib.UserSettingsMC.ENPQuality quality)
        {
            switch (quality)
            {
                case NPSyncLib.UserSettingsMC.ENPQuality.Low:
                    return EMTranscodeOutFormat.EMTranscodeOutFormat_Video_V1_EXTRA_LOW;
                case NPSyncLib.UserSettingsMC.ENPQuality.Best:
                    return EMTranscodeOutFormat.EMTranscodeOutFormat_Video_V1_HIGH;
                case NPSyncLib.UserSettingsMC.ENPQuality.Medium:
                    return EMTranscodeOutFormat.EMTranscodeOutFormat_Video_V1_MEDIUM;
                case NPSyncLib.UserSettingsMC.ENPQuality.Original:
                default:
                    return EMTranscodeOutFormat.EMTranscodeOutFormat_None;
            }
        }

        /// <summary>
        /// Any format not listed, including the image formats, maps back to Original.
        /// </summary>
        public override NPSyncLib.UserSettingsMC.ENPQuality ConvertTranscodeOutFormatToNPQuality(EMTranscodeOutFormat format)
        {
            switch (format)
            {
                case EMTranscodeOutFormat.EMTranscodeOutFormat_Video_V1_EXTRA_LOW:
                    return NPSyncLib.UserSettingsMC.ENPQuality.Low;
                case EMTranscodeOutFormat.EMTranscodeOutFormat_Video_V1_HIGH:
                    return NPSyncLib.UserSettingsMC.ENPQuality.Best;
                case EMTranscodeOutFormat.EMTranscodeOutFormat_Video_V1_MEDIUM:
                    return NPSyncLib.UserSettingsMC.ENPQuality.Medium;
                default:
                    return NPSyncLib.UserSettingsMC.ENPQuality.Original;
            }
        }

        /// <summary>
        /// Same decision as the image version, driven by VideoQuality. An item with Original
        /// quality falls back to Low only when the helper requires and supports transcoding.
        /// </summary>
        public override NPTranscodeItem CreateTranscodeItem(IMItem item, IMItem config, NPSyncLib.UserSettingsMC mcSettings, INPTrancodeController trHelper)
        {
            string uri = DataStoreLib.MDataStoreUtils.GetStringProperty(item, "URI", "http://sw.nokia.com/MdE");
            if (uri != null)
            {
                if (mcSettings.VideoQuality != NPSyncLib.UserSettingsMC.ENPQuality.Original)
                {
                    return CreateTrItem(item, config, trHelper, mcSettings.VideoQuality);
                }
                else
                    if (trHelper.MustBeTranscoded(item, config) && trHelper.IsSupportedViaTranscoding(item, config))
                    {
                        return CreateTrItem(item, config, trHelper, NPSyncLib.UserSettingsMC.ENPQuality.Low);
                    }
            }

            return null;
        }
    }

    /// <summary>
    /// Fallback for schema types that are neither Video nor Image. It reports no format, Original
    /// quality, no item and zero space, so callers treat the item as a plain copy.
    /// </summary>
    internal class NPNoTanscodingTranscodeItemUtility : INPTranscodeItemUtility
    {
        public EMTranscodeOutFormat ConvertNPQualityToTranscodeOutFormat(NPSyncLib.UserSettingsMC mcSettings)
        {
            return EMTranscodeOutFormat.EMTranscodeOutFormat_None;
        }

        public EMTranscodeOutFormat ConvertNPQualityToTranscodeOutFormat(NPSyncLib.UserSettingsMC.ENPQuality quality)
        {
            return EMTranscodeOutFormat.EMTranscodeOutFormat_None;
        }

        public NPSyncLib.UserSettingsMC.ENPQuality ConvertTranscodeOutFormatToNPQuality(EMTranscodeOutFormat format)
        {
            return NPSyncLib.UserSettingsMC.ENPQuality.Original;
        }

        public NPTranscodeItem CreateTranscodeItem(IMItem item, IMItem config, NPSyncLib.UserSettingsMC mcSettings, INPTrancodeController trHelper)
        {
            return null;
        }

        /// <summary>
        /// Zero, because no transcoded copy is produced.
        /// </summary>
        public long NeededSpace(IMItem item, NPSyncLib.UserSettingsMC mcSettings)
        {
            return 0;
        }
    }

    /// <summary>
    /// Hands out one of three shared instances. None of the shown utility classes holds instance
    /// fields, so callers can share them.
    /// </summary>
    public class NPTranscodeItemUtilityFactory
    {
        static INPTranscodeItemUtility video = new NPVideoTranscodeItemUtility();
        static INPTranscodeItemUtility image = new NPImageTranscodeItemUtility();
        static INPTranscodeItemUtility notrans = new NPNoTanscodingTranscodeItemUtility();

        /// <summary>
        /// Matching is exact and case-sensitive. "video", an empty string or null all fall to the
        /// no-transcoding utility.
        /// </summary>
        public static INPTranscodeItemUtility GetTranscodeItemUtility(string schemaType)
        {
            switch (schemaType)
            {
                case "Video":
                    return video;
                case "Image":
                    return image;
                default:
                    return notrans;
            }
        }

        public static INPTranscodeItemUtility GetTranscodeItemUtility(IMItem item)
        {
            // The ItemType property holds a MIME type, which the helper's map converts to a schema
            // type.
            string mimeType = DataStoreLib.MDataStoreUtils.GetStringProperty(item, "ItemType", "http://sw.nokia.com/MdE");
            // Stays empty when the MIME type has no mapping, which selects the no-transcoding
            // utility.
            string schemaType = "";
            if (ClassLibrary.NPCTHelper.Instance.MimeTypeToSchemaType.Contains(mimeType))
            {
                schemaType = ClassLibrary.NPCTHelper.Instance.MimeTypeToSchemaType[mimeType];
            }
            return GetTranscodeItemUtility(schemaType);
        }
    }
}
