using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Nokia.MPlatform.MEvent;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MTransfer;
using System.Threading;
using System.IO;
using Nokia.PCFramework.OviShareNet;
using System.Drawing;
using System.Drawing.Imaging;

namespace Nokia.MPlatform.MOviShareTransfer
{
    /// <summary>
    /// Delegate will be used by the events of MPL
    /// components
    /// </summary>
    /// <param name="objEvent">What the event is</param>
    [ComVisible(false)]
    public delegate void OnEventDelegate(object objEvent);

    /// <summary>
    /// Interface that MOviShare transport 
    /// exposes.
    /// </summary>
    [ComVisible(true)]
    public interface IMOviShareTransferInit
    {
        void Init(
            MItem config,
            OviShareNet oviShare,
            Channel fixedChannel);
    }

    /// <summary>
    /// OviShare transport
    /// </summary>
    [Guid("C55CF6CA-8D03-4f68-AF4B-31170E7EDD90")]
    [ComVisible(true), ComSourceInterfaces(typeof(IMEventListener))]
    [ClassInterface(ClassInterfaceType.None)]
    internal class MOviShareTransfer : IMTransfer, IMTransferInfo, IMOviShareTransferInit
    {
        private const string NsTransferConfig = "http://www.nokia.com/Me2e/ns/transfer#config";
        private const string NsTransferEvent = "http://www.nokia.com/Me2e/ns/transfer#event";
        private const string NsTransferItem = "http://www.nokia.com/Me2e/ns/transfer#item";
        private const string NsMdE = "http://sw.nokia.com/MdE";
        private const string NsOviShareTransfer = "http://www.nokia.com/Me2e/ns/ovisharetransfer";
        private const string NsDatastore = "http://www.nokia.com/Me2e/ns/datastore";

        private OnEventDelegate m_onEvent; 
            // The delegate that user registered to get the events

        // Notices on events
        public event OnEventDelegate OnEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_onEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_onEvent -= value;
            }
        }

        private MEventDispatcher m_eventDispatcher;

        private OviShareNet m_oviShare;
        private MItem m_config;
        private Channel m_fixedChannel;
        private string m_strUserID;
        private string m_strTempPath;
        private long m_Progress;

        Dictionary<String, String> m_acceptedTypesToExtension = new Dictionary<String, String>();

        /// <summary>
        /// This must be called by MPL before any other functions of 
        /// the transport can be used. If this is not known at time 
        /// of initialization, a dummy config should be provided.
        /// </summary>
        /// <param name="config">item that defines this transport. Upon 
        /// success the transport should fill previously empty fields.
        /// These include UID, name, AcceptedTypes and Type.</param>
        /// <param name="fixedChannel">channel that the transport operates.
        /// If this is null, the transport should provide channel handling
        /// abilities.</param>
        public void Init(MItem config, OviShareNet oviShare, Channel fixedChannel)
        {
            // Init must run before any other member: it sets the service object, the configuration
            // and the accepted types that the other methods use.
            m_Progress = 1;
            m_oviShare = oviShare;
            // Upload progress from the service is forwarded as send progress on a 0 to 100 scale.
            m_oviShare.ProgressEvent += new OnProgressEventDelegate(OnProgressEvent);
            m_fixedChannel = fixedChannel;
            // The configuration is cloned, so later changes to the caller's item do not affect
            // this transport and the caller's item receives none of the fields set below.
            m_config = config.Clone();
            m_strUserID = m_oviShare.GetSignedInUserId();
            String strName = "Ovi Share (" + m_strUserID + ")";
            // With a fixed channel the name includes its title, for example "Ovi Share (user):
            // Holidays", so transports for different channels can be told apart.
            if (fixedChannel != null)
            {
                strName += ": ";
                strName += fixedChannel.channelTitle;
            }
               
            m_config.Properties["TransferType", NsTransferConfig] = "storage";
            m_config.Properties["TransferCLSID", NsTransferConfig] = "{C55CF6CA-8D03-4f68-AF4B-31170E7EDD90}";
            m_config.Properties["TransferEnumCLSID", NsTransferConfig] = "{DCD18746-4CFF-42ba-A1B1-E4D9E633194C}";
            
            // The UID depends only on the user id, so transports for the same user share a UID
            // even when their fixed channels differ.
            m_config.Properties["UID", NsTransferConfig] = "ovishare-" + m_strUserID;
            m_config.Properties["Name", NsTransferConfig] = strName;

            string[] arrAcceptedTypes = { "image/jpeg" };
            // Add throws if Init is called a second time on the same instance, because the key
            // already exists.
            m_acceptedTypesToExtension.Add(arrAcceptedTypes[0], "jpeg");
            m_config.Properties["AcceptedTypes", NsTransferConfig] = arrAcceptedTypes;
        }

        public void OnProgressEvent(object sender, ProgressEventArgs e)
        {
            DispatchEventProgress(EMTransferMethod.METHOD_SEND, (long)e.ProgressPercentage, 100);
        }

        private MEventDispatcher GetEventDispatcher()
        {
            // The dispatcher is created on first use with the handlers registered at that moment;
            // handlers added or removed later do not change it.
            if (m_eventDispatcher == null)
            {
                m_eventDispatcher = new MEventDispatcher();
                m_eventDispatcher.Init(m_onEvent);
            }
            return m_eventDispatcher;
        }

        private void DispatchEvent(EMTransferMethod nMethod, EMTransferEventType nEventType)
        {
            DispatchEventItem(nMethod, nEventType);
        }

        private void DispatchEventItem(EMTransferMethod nMethod, EMTransferEventType nEventType)
        {
            DispatchEventItem(nMethod, nEventType, null, EMItemStatus.STATUS_SUCCESS);
        }

        private void DispatchEventItem(EMTransferMethod nMethod, EMTransferEventType nEventType, MItem item, EMItemStatus nItemStatus)
        {
            DispatchEventItem(nMethod, nEventType, item, nItemStatus, null);
        }

        private void DispatchEventItem(EMTransferMethod nMethod, EMTransferEventType nEventType, MItem item, EMItemStatus nItemStatus, Exception ex)
        {
            // Without any subscriber no event item is built and nothing is dispatched.
            if (m_onEvent != null)
            {
                MItem mitemEvent = new MItemClass();                
                mitemEvent.Properties["Method", NsTransferEvent] = (int)nMethod;
                mitemEvent.Properties["EventType", NsTransferEvent] = (int)nEventType;
                // Status, and error text, are set only when an item is given; the item-less
                // overloads send just the method and event type.
                if (item != null)
                {
                    mitemEvent.Properties["Item", NsTransferEvent] = item;
                    mitemEvent.Properties["ItemStatus", NsTransferEvent] = nItemStatus;
                    if (ex != null)
                    {
                        mitemEvent.Properties["ErrorXML", NsTransferEvent] = ex.ToString();
                    }
                }
                GetEventDispatcher().OnEvent(mitemEvent);
            }
        }

        private void DispatchEventError(EMTransferMethod nMethod, Exception ex)
        {
            if (m_onEvent != null)
            {
                MItem mitemEvent = new MItemClass();
                mitemEvent.Properties["Method", NsTransferEvent] = (int)nMethod;
                mitemEvent.Properties["EventType", NsTransferEvent] = (int)EMTransferEventType.ET_ERROR;
                mitemEvent.Properties["ErrorXML", NsTransferEvent] = ex.ToString();
                GetEventDispatcher().OnEvent(mitemEvent);
            }
        }

        private void DispatchEventProgress(EMTransferMethod nMethod, long nDone, long nTotal)
        {
            if (m_onEvent != null)
            {
                MItem mitemEvent = new MItemClass();
                mitemEvent.Properties["Method", NsTransferEvent] = (int)nMethod;
                mitemEvent.Properties["EventType", NsTransferEvent] = (int)EMTransferEventType.ET_PROGRESS;
                mitemEvent.Properties["Done", NsTransferEvent] = nDone;
                mitemEvent.Properties["Total", NsTransferEvent] = nTotal;
                GetEventDispatcher().OnEvent(mitemEvent);
            }
        }

        public void Abort(object nFlags)
        {
        }

        public bool AllowReceive
        {
            set
            {
            }
        }

        public void Delete(MEnum piItems, object objFlags)
        {
            try
            {
                int nFlag = 0;
                try
                {
                    nFlag = Convert.ToInt32(objFlags);
                }
                catch (Exception)
                {

                }
                int nDone = 0;
                // Items are only counted and reported; nothing is removed on the service, matching
                // CAPABILITY_DELETE being reported as unsupported.
                foreach (IMItem item in piItems)
                {
                    nDone++;
                    string strRemoteId = (string)item.Properties["RemoteID", NsTransferItem];

                    DispatchEventProgress(EMTransferMethod.METHOD_DELETE, nDone, piItems.Count);
                }
                DispatchEvent(EMTransferMethod.METHOD_DELETE, EMTransferEventType.ET_COMPLETE);
            }
            catch (Exception ex)
            {
                DispatchEventError(EMTransferMethod.METHOD_DELETE, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the channels the user can contribute to and the 
        /// user's media that are available in the remote service and 
        /// can be fetched from the transport using Fetch command.
        /// </summary>
        /// <param name="nFlags">not used</param>
        /// <param name="piFilterEnum">not used</param>
        /// <returns> transport enumeration with one instance of the IMItem interface per item present in the transport. The transport fills 
        /// the RemoteID, ItemType and Title fields.</returns>
        public MEnum Enum(object nFlags, object piFilterEnum)
        {
            try
            {
                MEnum mElements = new MEnumClass();

                // The pauses before each service request space out the calls and make every
                // enumeration take at least one second.
                Thread.Sleep(500);

                Channels channels = m_oviShare.GetContributableChannels();
                foreach (Channel channel in channels.channels)
                {
                    MItem mitemChannel = new MItemClass();
                    mitemChannel.Properties["RemoteID", NsTransferItem] = channel.channelName;
                    // Channels are marked with their own item type so Fetch can tell them apart
                    // from images.
                    mitemChannel.Properties["ItemType", NsMdE] = "application/vnd.nokia.ovishare.channel";
                    mitemChannel.Properties["Title", NsMdE] = channel.channelTitle;
                    mitemChannel.Properties["ChannelAccess", NsOviShareTransfer] = channel.channelAccess;
                    mElements.Add(mitemChannel);
                    DispatchEventItem(EMTransferMethod.METHOD_ENUM, EMTransferEventType.ET_ITEMSTATUSUPDATE, mitemChannel, EMItemStatus.STATUS_SUCCESS);
                }

                Thread.Sleep(500);

                MediaList mediaList = m_oviShare.GetUsersMediaList(MediaSize.Thumbnail);
                // A null media list or list of media is treated as having no pictures, while the
                // channels found are still returned.
                if (mediaList != null && mediaList.mediaInfo != null)
                {
                    foreach (Media media in mediaList.mediaInfo)
                    {
                        MItem mitemMedia = new MItemClass();
                        mitemMedia.Properties["RemoteID", NsTransferItem] = media.mediaName;
                        mitemMedia.Properties["ItemType", NsMdE] = "image/jpeg";
                        mitemMedia.Properties["Title", NsMdE] = media.mediaTitle;
                        // The pictures exist only on the service until Fetch saves a thumbnail and
                        // sets the URI.
                        mitemMedia.Properties["FileMissing", NsDatastore] = true;
                        mElements.Add(mitemMedia);
                        DispatchEventItem(EMTransferMethod.METHOD_ENUM, EMTransferEventType.ET_ITEMSTATUSUPDATE, mitemMedia, EMItemStatus.STATUS_SUCCESS);
                    }
                }
                
                DispatchEvent(EMTransferMethod.METHOD_ENUM, EMTransferEventType.ET_COMPLETE);
                return mElements;
            }
            catch (Exception ex)
            {
                DispatchEventError(EMTransferMethod.METHOD_ENUM, ex);
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            }
        }

        // Returns the temporary path
        private string GetTempPath()
        {
            if (String.IsNullOrEmpty(m_strTempPath))
            {
                // The folder is cleared and recreated only on the first call of this instance, so
                // thumbnails from earlier runs are removed while those fetched in this run stay
                // until the object is gone.
                m_strTempPath = Path.Combine(Path.GetTempPath(), "MOviShareTransfer");
                try
                {
                    // A failed delete is ignored, for instance when the folder does not exist yet
                    // or a file is locked; CreateDirectory below still succeeds on an existing
                    // folder.
                    Directory.Delete(m_strTempPath, true);
                }
                catch (Exception)
                {
                }
                Directory.CreateDirectory(m_strTempPath);
            }
            return m_strTempPath;
        }

        // Returns the full path of the file inside the given folder
        private static string GetPathInFolder(string strFolder, string strFileName)
        {
            // Appending a trailing separator makes the prefix test below match whole folder names
            // only, so a folder such as "MOviShareTransferX" does not pass as being inside
            // "MOviShareTransfer".
            string strBase = Path.GetFullPath(strFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves any ".." segments and rooted names in the file name before the
            // check, so a name that climbs out of the folder or points elsewhere is rejected
            // instead of written.
            string strFull = Path.GetFullPath(Path.Combine(strBase, strFileName));
            // The comparison ignores case because Windows paths are case-insensitive; a result
            // outside the base folder throws and the caller reports that item as failed.
            if (!strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid file name: " + strFileName);
            }
            return strFull;
        }

        /// <summary>
        /// Saves the GIF thumbnail stream as JPEG file
        /// </summary>
        /// <param name="stream">The GIF thumbnail stream</param>
        /// <param name="strFilepath">File path for the jpeg file</param>
        private void SaveFile(Stream stream, string strFilepath)
        {
            // The existing file is removed first so a thumbnail from a previous fetch of the same
            // id is replaced; deleting a missing file does not throw.
            File.Delete(strFilepath);
            // The stream is decoded whatever its format and written again as JPEG, so the saved
            // file matches its ".jpg" name.
            Image mImageThumbnail = Image.FromStream(stream);
            mImageThumbnail.Save(strFilepath, ImageFormat.Jpeg);
        }

        /// <summary>
        /// This method is used to pick items from the remote resource or 
        /// from the content originator. The resources pointed bye the items 
        /// are moved under the MPlatform control with a suitable method 
        /// (copy, move, synchronization, local sync with a timestamp, other). 
        /// After the method has been called successfully the URI, ModifyTime 
        /// and content type for each item should point to a resource that can 
        /// comprise the content or metadata of the item. The type of the 
        /// resource may vary based on the transport type. 
        /// 
        /// For a datastore transports the transport copies the content to the 
        /// client's HW and creates a metadata for the item. For messaging 
        /// transports the transport requests the original creators of the 
        /// messages that the metadata and content should be sent over the 
        /// transport to the client. The use of the message cannot happen immediately and it is 
        /// not necessary to call message specific version of the Fetch command.
        /// </summary>
        /// <param name="piItems">the items that the client needs to get</param>
        /// <param name="objFlags">the flags that the service uses to send 
        /// options to the transports</param>
        /// <returns>an empty enumeration. Each fetched image item gets its URI
        /// set to the thumbnail file saved in the temporary folder.</returns>
        public MEnum Fetch(MEnum piItems, object objFlags)
        {
            try
            {
                MEnum mItemResults = new MEnumClass();

                int nFlag = 0;
                try
                {
                    nFlag = Convert.ToInt32(objFlags);
                }
                catch (Exception)
                {

                }

                int done = 0;
                foreach (MItem item in piItems)
                {
                    try
                    {
                        ++done;
                        String strRemoteId = (String)item.Properties["RemoteID", NsTransferItem];

                        // check type.
                        String strItemType = (String)item.Properties["ItemType", NsMdE];

                        // Only JPEG image items are fetched; channel items and any other type are
                        // skipped without a status event, but the finally block still reports
                        // progress for them.
                        if (strItemType == "application/vnd.nokia.ovishare.channel" || strItemType != "image/jpeg")
                        {
                            continue;
                        }

                        // The pause runs before each thumbnail request, so fetching 10 images
                        // takes at least 7 seconds plus the service time.
                        Thread.Sleep(700);

                        Stream mstreamThumbnail = m_oviShare.GetMediaThumbnailStream(strRemoteId);

                        // Save as jpg format

                        String strFilename = GetPathInFolder(GetTempPath(), strRemoteId + ".jpg");
                        SaveFile(mstreamThumbnail, strFilename);

                        item.Properties["URI", NsMdE] = strFilename;

                        DispatchEventItem(EMTransferMethod.METHOD_FETCH, EMTransferEventType.ET_ITEMSTATUSUPDATE, item, EMItemStatus.STATUS_SUCCESS);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one item is reported with that item and does not stop the
                        // loop; only errors outside the loop reach the outer catch.
                        DispatchEventItem(EMTransferMethod.METHOD_FETCH, EMTransferEventType.ET_ITEMSTATUSUPDATE, item, EMItemStatus.STATUS_FAILURE, ex);
                    }
                    finally
                    {
                        // Dispatch fetch event in any case (no matter how many exceptions there are)
                        DispatchEventProgress(EMTransferMethod.METHOD_FETCH, done, piItems.Count);
                    }
                }

                DispatchEvent(EMTransferMethod.METHOD_FETCH, EMTransferEventType.ET_COMPLETE);

                // The returned enumeration is always empty; results reach the caller through the
                // URI set on each input item and through the status events.
                return mItemResults;
            }
            catch (Exception ex)
            {
                DispatchEventError(EMTransferMethod.METHOD_FETCH, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Query capability depending on the actual OviShare implementation
        /// </summary>
        /// <param name="nCapability">A requested capability</param>
        /// <returns>True if the request is supported</returns>
        public bool QueryCapability(int nCapability)
        {
            // The capability number is cast to the enum; any value outside the listed cases
            // returns false.
            switch ((EMTransferCapability)nCapability)
            {
                case EMTransferCapability.CAPABILITY_FETCH:
                case EMTransferCapability.CAPABILITY_ENUM:
                case EMTransferCapability.CAPABILITY_CREATE_ADDRESS_BOOK:
                case EMTransferCapability.CAPABILITY_MIME:
                    return true;
                case EMTransferCapability.CAPABILITY_DELETE:
                default:
                    return false;
            }
        }

        /// <summary>
        /// This method uploads the given items to the service. With a fixed 
        /// channel the items are uploaded to that channel; only items of 
        /// an accepted type are sent.
        /// </summary>
        /// <param name="piItems">the items that the client needs to send</param>
        /// <param name="nFlags">not used</param>
        public void Send(MEnum piItems, object nFlags)
        {
            if (m_fixedChannel != null)
            {
                // Sends only to the specified channel.
                try
                {
                    int nDone = 0;
                    foreach (IMItem item in piItems)
                    {
                        nDone++;
                        DispatchEventProgress(EMTransferMethod.METHOD_SEND, 0, 100);
                        String strItemType = (String)item.Properties["ItemType", NsMdE];
                        String strUri = (String)item.Properties["URI", NsMdE];
                        
                        // An item of a type not in the accepted list is reported as failed and the
                        // loop moves on to the next item.
                        if (!m_acceptedTypesToExtension.ContainsKey(strItemType))
                        {
                            DispatchEventItem(EMTransferMethod.METHOD_SEND, EMTransferEventType.ET_ITEMSENT, item as MItem, EMItemStatus.STATUS_FAILURE, new Exception("ItemType not one of AcceptedTypes"));
                        }
                        else
                        {
                            // Check file-extension
                            String extension = Path.GetExtension(strUri).TrimStart('.');
                            String originalFile = strUri;

                            // When the extension differs from the one mapped to the type, the file
                            // is copied to the temp folder with the mapped extension added, for
                            // example "photo.jpg" becomes "photo.jpg.jpeg".
                            if (extension.ToLower() != m_acceptedTypesToExtension[strItemType].ToLower())
                            {
                                originalFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(strUri)) + "." + m_acceptedTypesToExtension[strItemType].ToLower();
                                // File.Copy does not overwrite, so a copy left behind by an
                                // earlier failed upload makes this item, and the rest of the
                                // batch, fail.
                                File.Copy(strUri, originalFile);
                            }

                            string strTitle = item.Properties["Title", NsMdE] as string;
                            if (strTitle == null)
                            {
                                strTitle = Path.GetFileNameWithoutExtension(strUri);
                            }

                            m_oviShare.UploadMedia(
                                originalFile,
                                m_fixedChannel.channelName,
                                strTitle,
                                String.Empty,
                                null,
                                String.Empty,
                                String.Empty);
                            DispatchEventProgress(EMTransferMethod.METHOD_SEND, 100, 100);
                            DispatchEventItem(EMTransferMethod.METHOD_SEND, EMTransferEventType.ET_ITEMSENT, item as MItem, EMItemStatus.STATUS_SUCCESS);

                            // Only the temporary copy is deleted, never the caller's file; if the
                            // upload throws, the copy stays behind.
                            if (strUri != originalFile)
                            {
                                File.Delete(originalFile);
                            }
                        }
                    }
                    // ET_COMPLETE is raised only when the whole loop finishes; any exception ends
                    // the batch so the remaining items are not sent.
                    DispatchEventItem(EMTransferMethod.METHOD_SEND, EMTransferEventType.ET_COMPLETE);
                }
                catch (OviShareNetAPIException ex)
                {
                    // Convert exception to correct format that Windows UI can understand
                    throw new Exception("OviShare : " + ex.Message);
                }
                catch (Exception ex)
                {
                    DispatchEventError(EMTransferMethod.METHOD_SEND, ex);
                    throw;
                }
            }
            else
            {
                // Uploads the item without a specific channel
                try
                {
                    int nDone = 0;
                    foreach (IMItem item in piItems)
                    {
                        DispatchEventProgress(EMTransferMethod.METHOD_SEND, 0, 100);
                        ++nDone;
                        String strItemType = (String)item.Properties["ItemType", NsMdE];
                        String strUri = (String)item.Properties["URI", NsMdE];
                        string strTitle = item.Properties["Title", NsMdE] as string;
                        if(strTitle == null)
                        {
                            strTitle = Path.GetFileNameWithoutExtension(strUri);
                        }

                        // Without a fixed channel neither the type nor the extension is checked,
                        // so any file the item points to is uploaded as it is.
                        m_oviShare.UploadMedia(strUri, strTitle, String.Empty, null, String.Empty, String.Empty);
                        DispatchEventProgress(EMTransferMethod.METHOD_SEND, 100, 100);
                        DispatchEventItem(EMTransferMethod.METHOD_SEND, EMTransferEventType.ET_ITEMSENT, item as MItem, EMItemStatus.STATUS_SUCCESS);
                    }
                    DispatchEventItem(EMTransferMethod.METHOD_SEND, EMTransferEventType.ET_COMPLETE);
                }
                catch (OviShareNetAPIException ex)
                {
                    // Convert exception to correct format that Windows UI can understand
                    throw new Exception("OviShare : " + ex.Message);
                }
                catch (Exception ex)
                {
                    DispatchEventError(EMTransferMethod.METHOD_SEND, ex);
                    throw;
                }
            }
        }

        public void SetItemStatus(MEnum pItems, object nStatusArray)
        {
            // This method is not used.
        }

        public object AcceptedTypes
        {
            get
            {
                // Before Init, or when the key is missing, an empty array is returned instead of
                // null.
                if (m_config != null && m_config.Properties.KeyExists("AcceptedTypes", NsTransferConfig))
                {
                    return m_config.Properties["AcceptedTypes", NsTransferConfig];
                }
                return new string[] { };
            }
        }

        public MItem Configuration
        {
            get
            {
                return m_config;
            }
        }

        public string Name
        {
            get
            {
                if (m_config != null && m_config.Properties.KeyExists("Name", NsTransferConfig))
                {
                    return (string)m_config.Properties["Name", NsTransferConfig];
                }
                return "";
            }
        }

        public string Type
        {
            get
            {
                if (m_config != null && m_config.Properties.KeyExists("TransferType", NsTransferConfig))
                {
                    return (string)m_config.Properties["TransferType", NsTransferConfig];
                }
                return "";
            }
        }

        public string UID
        {
            get
            {
                if (m_config != null && m_config.Properties.KeyExists("UID", NsTransferConfig))
                {
                    return (string)m_config.Properties["UID", NsTransferConfig];
                }
                return "";
            }
        }

    }
}
