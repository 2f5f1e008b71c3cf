using System;
using System.Collections.Generic;
using MTranscodeServiceClass = Nokia.MPlatform.MTranscodeServer.MTranscodeServiceClass;
using EMTranscodeServiceEvent = Nokia.MPlatform.MTranscodeServer.EMTranscodeServiceEvent;
using IMTranscodeInfo = Nokia.MPlatform.MTranscodeServer.IMTranscodeInfo;
using IMItem = Nokia.MPlatform.MItems.IMItem;
using IMEnum = Nokia.MPlatform.MItems.IMEnum;
using IMEnumProperty = Nokia.MPlatform.MItems.IMEnumProperty;
using MItem = Nokia.MPlatform.MItems.MItem;
using IMTranscodeService = Nokia.MPlatform.MTranscodeServer.IMTranscodeService;
using EMTranscodeOutFormat = Nokia.MPlatform.MTranscoder.EMTranscodeOutFormat;
using MDataStoreUtils = Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils;
using IMTranscodeItem = Nokia.MPlatform.MTranscoder.IMTranscodeItem;
using MTranscodeItemClass = Nokia.MPlatform.MTranscoder.MTranscodeItemClass;
using MTranscodeItem = Nokia.MPlatform.MTranscoder.MTranscodeItem;
using System.Threading;
using Nokia.MPlatform.MTranscodeServer;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.DataStoreLib;
using System.IO;
using Nokia.NokiaPhotos.NPSyncLib;
using System.ComponentModel;
using EMTranscodeFormatInfo =Nokia.MPlatform.MTranscoder.EMTranscodeFormatInfo;
using ENPDatastoreLinkTypes=Nokia.NokiaPhotos.DataStoreLib.MDSConstants.ENPDatastoreLinkTypes;


using System.Runtime.CompilerServices;
using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.Controllers
{
    public partial class NPTranscodingController : INPTrancodeController, IDisposable
    {
        public static readonly string LOWDISKSPACE = "LowDiskSpace";
        private MTranscodeServiceClass _trService = null;
        private IMTranscodeInfo _trInfo = null;
        private List<int> _transcodingIDs = new List<int>();
        private List<int> _transcodedIDs = new List<int>();
        private object _idLocker = new object();
        private AutoResetEvent _transcodeCompleteEvent = new AutoResetEvent(false);
        private object _cancelLocker = new object();
        private bool _transcoding = false;
        private bool _cancellationPending = false;
        private Dictionary<int, NPTranscodeItem> _trItems = new Dictionary<int, NPTranscodeItem>();

        

        public event ProgressChangedEventHandler ProgressChanged;
        public event NoParamDelegete TranscodingStarted;
        public event NoParamDelegete TranscodingEnded;
        public event TranscodingErrorDelgate TranscodingError;
        public event TranscodingErrorDelgate TranscodingAborted;

        
        
        public NPTranscodingController()
        {
        }

        #region INPTrancodeController Members

        public bool IsTranscoding
        {
            get
            {
                return _transcoding;
            }
            set
            {
                _transcoding = value;
            }
        }
        
        public void TranscodeVideoToMP4(IMItem item, string newuri)
        {
            // MP4 input is copied instead of transcoded, and an existing file at newuri is
            // overwritten. The access time is set to now, so the copy does not keep the original's
            // access time.
            if ("video/mp4" == (string)item.Properties["ItemType", "http://sw.nokia.com/MdE"])
            {
                string originalFile = MDataStoreUtils.GetStringProperty(item, "URI", "http://sw.nokia.com/MdE");
                File.Copy(originalFile, newuri, true);
                File.SetLastAccessTime(newuri, DateTime.Now);
            }
            else
            {
                try
                {
                    lock (_idLocker)
                    {
                        _transcoding = true;
                        _cancellationPending = false;
                        _transcodeCompleteEvent.Reset();
                        _transcodingIDs.Clear();
                        _transcodedIDs.Clear();
                        _trItems.Clear();

                        // The output always gets an .mp4 extension whatever newuri has, and it is
                        // made unique so no existing file is overwritten. The file produced can
                        // therefore differ from the path passed in.
                        string videouri = Path.Combine(Path.GetDirectoryName(newuri), Path.GetFileNameWithoutExtension(newuri) + ".mp4");
                        
                        videouri=FileUtilities.MakeFilenameUnique(videouri);

                        string origFilePath = MDataStoreUtils.GetStringProperty(item, "URI", "http://sw.nokia.com/MdE");
                        EMTranscodeOutFormat outputFormat = EMTranscodeOutFormat.EMTranscodeOutMP4;

                        MTranscodeItem VtranscodeItem = new MTranscodeItemClass();
                        VtranscodeItem.Init(origFilePath, videouri, (uint)outputFormat, System.Type.Missing);
                        NPTranscodeItem vtrItem = new NPTranscodeItem(item, VtranscodeItem, null);
                        vtrItem.Status = ENPTranscodeItemStatus.Initialized;
                        vtrItem.TranscodeItemOutFormat = outputFormat;
                        vtrItem.TranscodeJobID = -1;

                        //MetaData Testing
                        try
                        {
                            if (origFilePath != null)
                            {
                                _trService.GetFileInfo(origFilePath);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // The job is queued while the lock is held, so a start or completion event
                        // for this id waits at IsOwnEvent until the id is in _transcodingIDs.
                        int vidTrID = _trService.Add(VtranscodeItem, 0);
                        _transcodingIDs.Add(vidTrID);
                        vtrItem.TranscodeJobID = vidTrID;
                        _trItems.Add(vidTrID, vtrItem);
                    }
                    // _cancellationPending and the completion event are reset before the job is
                    // queued, so a cancel or signal left from an earlier run does not carry over.
                    WaitForTranscodeCompletion();
                }
                finally
                {
                    // Running jobs are not stopped if an exception is thrown; only the flag is
                    // cleared.
                    _transcoding = false;
                }
            }            
        }
        public bool MustTranscode(string productCode, IMItem item)
        {
            bool  mustTranscode=false;
            try
            {
                if (_trService != null)
                {
                    string filePath = MDataStoreUtils.GetStringProperty(item, "URI", "http://sw.nokia.com/MdE");
                    if (filePath != null)
                    {
                        //MetaData Testing
                        _trService.GetFileInfo(filePath);
                        // Any exception, including one from reading file info, is taken to mean no
                        // transcoding is needed, and that is also the answer when the service is
                        // not set.
                        _trService.GetOutputFormatsForFile(productCode, filePath, out mustTranscode);
                    }
                }
            }
            catch (Exception)
            {
                mustTranscode = false;
            }
            return mustTranscode;
        }

        public IMEnum TranscodeItemsIfNeccessary(IMEnum items, IMItem config)
        {
            //get mediaconnect device settings in order to obtain image quality
            UserSettingsMC deviceSettings = GetMCSettings(config);
            
            //remember the transcode item in relation to the transcode job ID
            List<NPTranscodeItem> transcodeItems = new List<NPTranscodeItem>();

            //calculate the space that will ne needed to transcode those items
            long neededSpace = 0;
            
            try
            {
                // The shared id lists and the item map are reset and refilled under _idLocker,
                // because service events read them from another thread through IsOwnEvent and
                // RemoveIDAndCheckIfComplete.
                lock (_idLocker)
                {
                    _transcoding = true;
                    _cancellationPending = false;
                    // The event is reset before new jobs are queued, so a signal left from an
                    // earlier run cannot end the wait at once.
                    _transcodeCompleteEvent.Reset();
                    _transcodingIDs.Clear();
                    _transcodedIDs.Clear();
                    _trItems.Clear();

                    //create all transcode items for all items that are set in the items enum and calculate the space they will require
                    foreach (IMItem item in items)
                    {
                        INPTranscodeItemUtility trItemUtil = NPTranscodeItemUtilityFactory.GetTranscodeItemUtility(item);
                        NPTranscodeItem trItem = trItemUtil.CreateTranscodeItem((MItem)item, config, deviceSettings, this);
                        if (trItem != null)
                        {
                            transcodeItems.Add(trItem);
                            // Space is only added up for items that actually got a transcode item;
                            // a null result means the item needs no conversion and is left out.
                            neededSpace += trItemUtil.NeededSpace(item, deviceSettings);
                        }
                    }

                    //check if we have enough space to continue
                    if (!IsEnoughSpaceToContinue(neededSpace))
                    {
                        string drive = new DirectoryInfo(NPUIGlobals.TempPath).Root.Name;
                        Exception e = new Exception(String.Format("Not Enough disk-space on drive {0} to perform transcoding", drive));
                        e.Data.Add(LOWDISKSPACE, drive);
                        throw e;
                    }

                    //add transcode items as transcode jobs to the service
                    foreach (NPTranscodeItem item in transcodeItems)
                    {   
                        int trID = _trService.Add(item.TranscodeItem, 0);

                        //avoid double entries
                        if (!_trItems.ContainsKey(trID))
                        {
                            _transcodingIDs.Add(trID);
                            item.TranscodeJobID = trID;
                            _trItems.Add(trID, item);                            
                        }
                        else
                        {
                            NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.NORMAL, "NPTranscodingController.TranscodeItemsIfNeccessary(): tried to add duplicate transcoding job!.");
                        }
                    }
                }
                //wait for all transcoding jobs to be completed
                WaitForTranscodeCompletion();

                //return only those items of the items enum that have successfully been transcoded
                return ReplaceOriginalItemsWithTranscodedItems(items);
            }
            finally
            {
                _transcoding = false;   
            }
        }

        public void Cancel()
        {
            lock (_cancelLocker)
            {
                _cancellationPending = true;    
            } 
        }

        public bool IsSupportedViaTranscoding(IMItem item, IMItem config)
        {
            bool mustBeTranscoded = false;
            int[] outFormats= GetPossibleOutputFormats(item, config, out mustBeTranscoded);
            // An empty format list means the device cannot take this item even after conversion.
            return (outFormats.Length>0);
        }

        public bool MustBeTranscoded(IMItem item, IMItem config)
        {
            bool needsTranscoding = false;
            int[] outFormats = GetPossibleOutputFormats(item,config, out needsTranscoding);
            return needsTranscoding;
        }


        public int[] GetPossibleOutputFormats(IMItem item,IMItem config)
        {
            bool mustBeTranscoded = false;
            return GetPossibleOutputFormats(item,config, out mustBeTranscoded);
        }

        /// <summary>
        /// Get's the suggested mime type of the file that gets prodce when applying quality to item on a certain device
        /// </summary>
        /// <param name="item"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public string GetSuggestedMimeType(IMItem item, IMItem config,UserSettingsMC.ENPQuality quality)
        {
            string mimeType = GetOutputFormatInfo(item, config, EMTranscodeFormatInfo.EMTranscodeFormatInfoMimeType, quality);
            // When no conversion is needed, the item's own mime type is returned, so the caller
            // always gets a type for what will be sent.
            return mimeType!=null? mimeType : MDataStoreUtils.GetStringProperty(item, "ItemType", "http://sw.nokia.com/MdE");
        }

        /// <summary>
        /// Gets the file extension of the file that will be produced when applying quality to item on a certain device
        /// </summary>
        /// <param name="item"></param>
        /// <param name="config"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public string GetSuggestedFileExtension(IMItem item, IMItem config, UserSettingsMC.ENPQuality quality)
        {
            string extension = GetOutputFormatInfo(item, config, EMTranscodeFormatInfo.EMTranscodeFormatInfoExtension, quality);
            // The fallback keeps the leading dot that Path.GetExtension returns.
            return extension != null ? extension : Path.GetExtension(MDataStoreUtils.GetStringProperty(item, "URI", "http://sw.nokia.com/MdE"));
        }

        private string GetOutputFormatInfo(IMItem item,IMItem config, EMTranscodeFormatInfo type,UserSettingsMC.ENPQuality quality)
        {
            INPTranscodeItemUtility trItemUtil = NPTranscodeItemUtilityFactory.GetTranscodeItemUtility(item);
            string productCode = MDataStoreUtils.GetStringProperty(config, "ProductCode", "http://www.nokia.com/Me2e/ns/transfer#config");
            EMTranscodeOutFormat outputFormat = trItemUtil.ConvertNPQualityToTranscodeOutFormat(quality);

            //return null if no transcodeing is neccessary , otherwise get formatinfo from transcode server
            if(outputFormat!=EMTranscodeOutFormat.EMTranscodeOutNone)
            {
                return (string)_trInfo.GetOutputFormatInfo(productCode, (int)outputFormat, (int)type);
            }
            return null;
        }
        #endregion


        /// <summary>
        /// Waits until there are no more transnodigjobs pending or until a cancelation requests is registered
        /// </summary>
        private void WaitForTranscodeCompletion()
        {
            //wait until there are no ids to be checked for completion ahy more
            while (_transcodingIDs.Count > 0)
            {                            
                //if the AutoReset-Event was not set wait for another , but check for cancallation first
                if (!_transcodeCompleteEvent.WaitOne(500, true))
                {

                    //only if no cancelling is registered we can continue to wait for the next timespan
                    lock (_cancelLocker)
                    {
                        if (_cancellationPending)
                        {
                            //cancel all remaining id's and clears the remaining ids
                            CancelAllRemainingTranscodingJobs();
                            // Break leaves the loop even when some ids could not be cancelled, so
                            // the caller goes on with whatever has been transcoded so far.
                            break;
                        }
                    }                    
                }
            }
        }
        /// <summary>
        /// Gets the output formats that are possible to produce from a given item.
        /// </summary>
        /// <param name="item">item contains the media that is about to transcode</param>
        /// <param name="config">config</param>
        /// <param name="mustBeTranscoded">if the original media must be transcoded this is true</param>
        /// <returns>Array of output formats</returns>
        private int[] GetPossibleOutputFormats(IMItem item, IMItem config, out bool mustBeTranscoded)
        {
            string productCode = MDataStoreUtils.GetStringProperty(config, "ProductCode", "http://www.nokia.com/Me2e/ns/transfer#config");
            int[] formats = (int[])_trInfo.GetOutputFormatsForItem(productCode, (MItem)item, out mustBeTranscoded);
            return formats;
        }
        /// <summary>
        /// Loads the settings from the mc user interface settings based on the serial number of the devie config settings
        /// </summary>
        /// <param name="config">Device Config with device serial number</param>
        /// <returns>settings that have been created on the mc device</returns>
        private UserSettingsMC GetMCSettings(IMItem config)
        {
            UserSettings usersettings = new UserSettings();
            usersettings.RegExchangeMCs(false);
            string serialnr = MDataStoreUtils.GetStringProperty(config, "SerialNumber", "http://www.nokia.com/Me2e/ns/transfer#config");
            // Null is returned for a device without saved settings, and callers pass that on to
            // the item utilities.
            if (usersettings.DictMCs.ContainsKey(serialnr))
            {
                return usersettings.DictMCs[serialnr];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Special Use case: if a service encounters an error during transferring, it might not have canceled the transcoding jobs it had aboout to transcode.
        /// in thjis case we will us the transcodefunctions to cancel any transcoing jobs wit ids that are still registewred ar this class
        /// </summary>
        private void CancelAllRemainingTranscodingJobs()
        {
            lock (_idLocker)
            {                
                for (int i = 0; i < _transcodingIDs.Count; i++)
                {
                    int jobID = _transcodingIDs[i];
                    // The running job cannot be taken out of the queue with Remove, so it is
                    // aborted instead; queued jobs are removed and stay in the list if Remove
                    // returns false.
                    if (jobID == _trService.GetCurrent())
                    {
                        _trService.Abort();
                        // The index is stepped back after removal so the element that moves into
                        // slot i is still visited on the next pass.
                        _transcodingIDs.RemoveAt(i--);
                    }
                    else if (_trService.Remove(jobID))
                    {
                        _transcodingIDs.RemoveAt(i--);
                    }
                }
            }

            //the ids are cleared now...notify callers
            if (_transcodingIDs.Count <= 0)
            {
                _transcodeCompleteEvent.Set();
                if (TranscodingEnded != null)
                {
                    TranscodingEnded();
                }
            }
        }

        private void ReportProgress(int percent)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(percent, null));
            }
        }

        private bool RemoveIDAndCheckIfComplete(int trID)
        {
            bool removed = false;
            // Moving an id from running to done and the completion check happen in one lock, so
            // two events finishing at once cannot both miss the empty state.
            lock (_idLocker)
            {
                if (_transcodingIDs.Remove(trID))
                {
                    _transcodedIDs.Add(trID);
                    removed = true;
                }
                
                // This runs for every event, even when the id was already removed, so
                // TranscodingEnded can be raised more than once for one run.
                if (_transcodingIDs.Count <= 0)
                {
                    _transcodeCompleteEvent.Set();
                    if (TranscodingEnded != null)
                    {
                        TranscodingEnded();
                    }
                }
            }
            return removed;
        }
        /// <summary>
        /// Replaces the items that where orgiginal handed over as a function parameter with the items that were transcoded.
        /// Note, if some transcoding of some items has failed, those items will not appear in the resulting enum list.
        /// </summary>
        /// <param name="items">original items</param>
        /// <returns>transcoded items</returns>
        private IMEnum ReplaceOriginalItemsWithTranscodedItems(IMEnum items)
        {
            IMEnum newItems = new MEnumClass();
            
            // note: Key is the original of the GUID __not__ the jobID !!!
            Dictionary<string, NPTranscodeItem> haveBeanTranscodedAndNeedToBeReplaced = new Dictionary<string, NPTranscodeItem>();
            
            foreach(NPTranscodeItem item in _trItems.Values)
            {
                haveBeanTranscodedAndNeedToBeReplaced.Add(item.OriginalItem.GUID, item);   
            }

            int cnt = items.Count;

            for (int i = 0; i < cnt; i ++)
            {
                string guid = ((IMItem)items[i]).GUID;
                if (haveBeanTranscodedAndNeedToBeReplaced.ContainsKey(guid) && haveBeanTranscodedAndNeedToBeReplaced[guid].Status == ENPTranscodeItemStatus.Transcoded)
                {
                    // The original slot in the caller's enum is overwritten before its links are
                    // repointed, so the link rewrite below also sees the new item.
                    items[i] = haveBeanTranscodedAndNeedToBeReplaced[guid].TranscodedItem;
                    newItems.Add(haveBeanTranscodedAndNeedToBeReplaced[guid].TranscodedItem, System.Type.Missing);
                    ReplaceRelatedItems(haveBeanTranscodedAndNeedToBeReplaced[guid].OriginalItem.GUID, haveBeanTranscodedAndNeedToBeReplaced[guid].TranscodedItem.GUID, items);
                }
            }

            return newItems;
        }

        /// <summary>
        /// The links are changed in place inside items; the returned enum is always empty.
        /// </summary>
        private IMEnum ReplaceRelatedItems(string originalItemGUID, string newItemGUID, IMEnum items)
        {
            IMEnum newItems = new MEnumClass();
            for (int i = 0; i < items.Count; i++)
            {
                // if the item is a link item -> modify it
                if (NPCTHelper.IsLink((IMItem)items[i]))
                {
                    string toGUID = MDataStoreUtils.GetStringProperty((IMItem)items[i], "ToGUID", "http://sw.nokia.com/MdE");
                    string fromGUID = MDataStoreUtils.GetStringProperty((IMItem)items[i], "FromGUID", "http://sw.nokia.com/MdE");

                    // Only one end is rewritten per link: if ToGUID matches, FromGUID is not
                    // looked at.
                    if (toGUID == originalItemGUID)
                    {
                        items[i] = ModifyLink((IMItem)items[i], "ToGUID", originalItemGUID, newItemGUID, items);
                    }
                    else if (fromGUID == originalItemGUID)
                    {
                        items[i] = ModifyLink((IMItem)items[i], "FromGUID", originalItemGUID, newItemGUID, items);
                    }                  
                }           
            }

            return newItems;
        }

        /// <summary>
        /// This method modifies the GUID of the existing link to a new GUID
        /// and modifies the appropriate field of the link item (ToGUID,FromGUID)
        /// the value of that field is replaced with the new GUID for the element
        /// </summary>
        /// <param name="link">Link item</param>
        /// <param name="fieldName">can either be "ToGUID" or "FromGUID"</param>
        /// <param name="newItemGUID">New GUID of the item that gets replaced</param>
        private IMItem ModifyLink(IMItem link, string fieldName, string originalItemGUID, string newItemGUID, IMEnum items)
        {
            // For list alternative links, the item at the other end gets a new GUID as well, and
            // the link is pointed at it. Every rewritten link also gets a fresh GUID of its own.
            int linktype = MDataStoreUtils.GetIntProperty(link, "LinkType", "http://sw.nokia.com/MdE");
            //the link needs to be updated so that the correct alternative is referenced
            if (linktype == (int)ENPDatastoreLinkTypes.ListAlternativeItem)
            {                
                string otherFieldName = fieldName == "FromGUID" ? "ToGUID" : "FromGUID";
                string contextItemOriginGUID = MDataStoreUtils.GetStringProperty(link, otherFieldName, "http://sw.nokia.com/MdE");
                string contextItemNewGUID = ModifyContextItem(items, contextItemOriginGUID);
                ModifyLink(link, otherFieldName, contextItemNewGUID);
                    
                return ModifyLink(link, fieldName, newItemGUID);
            }
            else
            {
                return ModifyLink(link, fieldName, newItemGUID);
            }
        }

        private string ModifyContextItem(IMEnum items, string contextItemOriginalGUID)
        {
            // A new GUID is returned even when no item in the enum has the original GUID; the link
            // is then pointed at a GUID that no item carries.
            string contextItemNewGUID = MDataStoreUtils.NewGUID();

            for (int i = 0; i < items.Count; i++)
            {
                IMItem contextItem = (IMItem)items[i];
                if (contextItem.GUID == contextItemOriginalGUID)
                {
                    ((IMItem)items[i]).GUID = contextItemNewGUID;
                    break;
                }
            }

            return contextItemNewGUID;
        }

        private IMItem ModifyLink(IMItem link, string fieldName, string newItemGUID)
        {
            link.GUID = MDataStoreUtils.NewGUID();
            link.Properties[fieldName, "http://sw.nokia.com/MdE"] = newItemGUID;
            return link;
        }

        private bool IsEnoughSpaceToContinue(long neededSpace)
        {
            string tempPath = NPUIGlobals.TempPath;
            DirectoryInfo tmpDir = new DirectoryInfo(tempPath);
            string drive = tmpDir.Root.Name;
            DriveInfo tmpDrive = new DriveInfo(drive);
            // The free space has to be strictly larger than the need, so an exact match counts as
            // not enough. Only the drive of the temp path is checked.
            return tmpDrive.AvailableFreeSpace > neededSpace;
        }

        /// <summary>
        /// Transcoding ID is only "ours" if it is stored in __transcodingIDs
        /// </summary>
        /// <param name="trID"></param>
        /// <returns></returns>
        private bool IsOwnEvent(int trID)
        {
            bool isOwn = false;
            lock (_idLocker)
            {
                // Events from the shared service for jobs this instance did not queue, or has
                // already finished, are ignored.
                isOwn = _transcodingIDs.Contains(trID);
            }
            return isOwn;
        }
        private IMItem CreateNewItem(int trID, string uri)
        {
            MItem item = new MItemClass();
            item.GUID = MDataStoreUtils.NewGUID();
            item.Properties["URI", "http://sw.nokia.com/MdE"] = uri;           
            // The new item is only filled in from _trItems, so this must run while the job's entry
            // is still there, before the run's lists are cleared.
            EMTranscodeOutFormat trOutFormat = _trItems[trID].TranscodeItemOutFormat;
            INPTranscodeItemUtility npTrItemUtil = NPTranscodeItemUtilityFactory.GetTranscodeItemUtility(_trItems[trID].OriginalItem);
            UserSettingsMC.ENPQuality npQuality = npTrItemUtil.ConvertTranscodeOutFormatToNPQuality(trOutFormat);
            item.Properties["ItemType", "http://sw.nokia.com/MdE"] = GetSuggestedMimeType(_trItems[trID].OriginalItem, _trItems[trID].DeviceConfigItem, npQuality);
            // Resized is set to true on every transcoded item, whatever the output format.
            item.Properties["Resized", "http://sw.nokia.com/MdE"] = true;
            
            ModifyItemDates(_trItems[trID].OriginalItem, item);
            
            
            return item;
        }
        private void ModifyItemDates(IMItem originalItem, IMItem newItem)
        { 
            string newUri = (string)newItem.Properties["URI", "http://sw.nokia.com/MdE"];

            //CreationDate
            if (originalItem.Properties.KeyExists("CreationDate", "http://sw.nokia.com/MdE"))
            {
                DateTime creationDate = (DateTime)originalItem.Properties["CreationDate", "http://sw.nokia.com/MdE"];
                // The original's dates are written onto the output file so the device sorts
                // converted media like the originals. Creation date is used as stored, while
                // modified dates are converted to local time first.
                File.SetCreationTime(newUri, creationDate);
            }

            //ModifyDate
            if (originalItem.Properties.KeyExists("FileModifiedDate", "http://www.nokia.com/Me2e/ns/datastore"))
            {
                DateTime modifyDate = (DateTime)originalItem.Properties["FileModifiedDate", "http://www.nokia.com/Me2e/ns/datastore"];
                File.SetLastWriteTime(newUri, modifyDate.ToLocalTime());
            }
            //Fallback: set modifiydate to last modifieddate if there is no dataStoreItem available
            else if (originalItem.Properties.KeyExists("LastModifiedDate", "http://sw.nokia.com/MdE"))
            {
                DateTime modifyDate = (DateTime)originalItem.Properties["LastModifiedDate", "http://sw.nokia.com/MdE"];
                File.SetLastWriteTime(newUri, modifyDate.ToLocalTime());
            }

            
        }
        #region eventhandlers

        private class TranscodeEvent
        {
            public EMTranscodeServiceEvent m_eType = EMTranscodeServiceEvent.EMTranscodeServiceError;
            public int m_nItemID;
            public string m_strInFile;
            public string m_strOutFile;
            public EMTranscodeOutFormat m_eOutFormat;
            public int m_nTimestamp;
            private static string GetString(IMItem eventItem, string strName, string strNamespace)
            {
                if (eventItem.Properties.KeyExists(strName, strNamespace))
                    return Convert.ToString(eventItem.Properties[strName, strNamespace]);
                return null;
            }
            private static int GetInt32(IMItem eventItem, string strName, string strNamespace)
            {
                if (eventItem.Properties.KeyExists(strName, strNamespace))
                    return Convert.ToInt32(eventItem.Properties[strName, strNamespace]);
                // A missing key gives -1 for ids, formats and the type, so an event without an
                // ItemID will not match any job id the service has handed out.
                return -1;
            }
            public TranscodeEvent(IMItem eventItem)
            {
                m_nItemID = GetInt32(eventItem, "ItemID", "http://www.nokia.com/Me2e/ns/transcode");
                m_strInFile = GetString(eventItem, "InFile", "http://www.nokia.com/Me2e/ns/transcode");
                m_strOutFile = GetString(eventItem, "OutFile", "http://www.nokia.com/Me2e/ns/transcode");
                m_eOutFormat = (EMTranscodeOutFormat)GetInt32(eventItem, "OutFormat", "http://www.nokia.com/Me2e/ns/transcode");
                m_eType = (EMTranscodeServiceEvent)GetInt32(eventItem, "Type", "http://www.nokia.com/Me2e/ns/transcode");
                m_nTimestamp = GetInt32(eventItem, "TimeStamp", "http://www.nokia.com/Me2e/ns/transcode");
            }
            public override string ToString()
            {
                string szStr;
                szStr = String.Format("Transcoding Job {0} {1} ('{2}'-->'{3}' [{4}]) timestamp={5}", new Object[] { m_nItemID, m_eType.ToString(), m_strInFile, m_strOutFile, m_eOutFormat, m_nTimestamp });
                return szStr;
            }
        }


        private void _trService_OnEvent(object eventObject)
        {
            IMItem eventItem = eventObject as IMItem;
            TranscodeEvent trEvent = new TranscodeEvent(eventItem);            

            //this is to make sure the same transcoding instance does not handel the event from a different simultaniously running transcoding instance
            if (IsOwnEvent(trEvent.m_nItemID))
            {
                switch (trEvent.m_eType)
                {
                    case EMTranscodeServiceEvent.EMTranscodeServiceStarted://Job started
                        TranscodingStartedHandler(trEvent.m_nItemID, eventItem);
                        break;
                    case EMTranscodeServiceEvent.EMTranscodeServiceProgress://Job in progress
                        TranscodingProgressHandler(trEvent.m_nItemID, eventItem);
                        break;
                    case EMTranscodeServiceEvent.EMTranscodeServicePaused://Job paused
                        TranscodingPausedHandler(trEvent.m_nItemID, eventItem);
                        break;
                    case EMTranscodeServiceEvent.EMTranscodeServiceError://Job error
                        TranscodingErrorHandler(trEvent.m_nItemID, eventItem);
                        break;
                    case EMTranscodeServiceEvent.EMTranscodeServiceContinued://Job continued
                        TranscodingContinuedHandler(trEvent.m_nItemID, eventItem);
                        break;
                    case EMTranscodeServiceEvent.EMTranscodeServiceCompleted://Transcoding completed
                        TrascodingCompletedHandler(trEvent.m_nItemID, eventItem);
                        break;
                    case EMTranscodeServiceEvent.EMTranscodeServiceAborted://Job aborted
                        TranscodingAbortedHandler(trEvent.m_nItemID, eventItem);
                        break;
                    default:
                        break;
                }
            }
        }

        private void TranscodingStartedHandler(int trID, IMItem eventItem)
        {
            lock (_idLocker)
            {
                // TranscodingStarted is raised only while no job of this run has finished, which
                // means once per run unless several jobs start before the first one ends.
                if (_transcodedIDs.Count <= 0 && TranscodingStarted!=null)
                {
                    TranscodingStarted();
                    
                }
                _trItems[trID].Status = ENPTranscodeItemStatus.Transcoding;
            }
        }

        private void TranscodingProgressHandler(int trID, IMItem eventItem)
        {
            long done = MDataStoreUtils.GetIntProperty(eventItem, "Done", "http://www.nokia.com/Me2e/ns/transcode");
            long total = MDataStoreUtils.GetIntProperty(eventItem, "Total", "http://www.nokia.com/Me2e/ns/transcode");
            long amount = 0;
            lock (_idLocker)
            {
                amount = _transcodedIDs.Count + _transcodingIDs.Count;
            }

            // Overall percent counts finished jobs as whole units plus the running job's fraction,
            // divided by all jobs this run. With 3 jobs, 1 finished and the current one at 50 of
            // 200 done, that is (0.25 + 1) / 3 * 100 = 41. The finished count is read again here
            // without the lock, so it can differ from the one used for the amount.
            int percent = (int)(((done / (double) total + _transcodedIDs.Count) / amount) * 100);
            ReportProgress(percent);
        }

        private void TranscodingPausedHandler(int trID, IMItem eventItem)
        {
            _trItems[trID].Status = ENPTranscodeItemStatus.Paused;
        }

        private void TranscodingErrorHandler(int trID, IMItem eventItem)
        {
            // A failed job is first marked and reported, then removed, so listeners see the item
            // before the end of the run can be signalled.
            _trItems[trID].Status = ENPTranscodeItemStatus.Failed;
            if (TranscodingError != null)
            {
                TranscodingError(_trItems[trID].OriginalItem);
            }
            RemoveIDAndCheckIfComplete(trID);
        }

        private void TranscodingContinuedHandler(int trID, IMItem eventItem)
        {
            _trItems[trID].Status = ENPTranscodeItemStatus.Transcoding;
        }

        private void TrascodingCompletedHandler(int trID, IMItem eventItem)
        {
            // The id is removed in finally, so a failure while building the new item still counts
            // the job as done; its status then stays as it was, and the item is left out of the
            // result.
            try
            {                
                string outFile = MDataStoreUtils.GetStringProperty(eventItem, "OutFile", "http://www.nokia.com/Me2e/ns/transcode");
                IMItem newItem = CreateNewItem(trID, outFile);
                _trItems[trID].TranscodedItem = newItem;
                _trItems[trID].Status = ENPTranscodeItemStatus.Transcoded;
            }
            finally
            {
                RemoveIDAndCheckIfComplete(trID);
            }
            
        }

        private void TranscodingAbortedHandler(int trID, IMItem eventItem)
        {
            // An aborted job is marked and reported before its id is removed, the same order as
            // for errors.
            _trItems[trID].Status = ENPTranscodeItemStatus.Aborted;
            if (TranscodingAborted != null)
            {
                TranscodingAborted(_trItems[trID].OriginalItem);
            }
            RemoveIDAndCheckIfComplete(trID);
        }

        #endregion
        
        }
}
