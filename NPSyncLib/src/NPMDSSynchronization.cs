/*
 * Runs MDS synchronization between a device and the PC data store through an
 * MSynchronizationService, by overriding the step methods of NPSynchronizationBase. PreSynchronize
 * resets the status and per-run state, prepares the sync set and narrows the device's accepted
 * types from its copy settings; StartSynchronization then launches an asynchronous run. Service
 * events reach NPMDSSynchronization_OnEvent, which logs them and routes remote-delete queries into
 * _links and _items, flushes delete decisions back to the service, and passes every other event
 * type to HandleSynchronizationEvent. The _links and _items collections are created in
 * PreSynchronize, so that call must come before any delete query arrives. On finish, received
 * images and videos replace the data store's latest list before SynchronizationFinished is fired
 * with the sync result.
 */
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MSynchronizationService;
using Nokia.MPlatform.MTransfer;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using System;
using System.Collections.Generic;
using System.Text;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    internal class NPMDSSynchronization : NPSynchronizationBase, INPSynchronizationManager
    {
        private static readonly string FAVORITE_ALBUM_QUERY = " ( Album.Type = " + Convert.ToInt32(EMAlbumType.EMFavorites) + " AND Item.ItemType = \"" + ConstantsMC.NP_MIME_ALBUM + "\")";
        private bool _autoSyncRequired;
        /// <summary>
        /// Link items seen in QueryRemoteItemDelete events during the current run;
        /// AlbumRemoveItemDeleteHandler reads them at flush time.
        /// </summary>
        private List<IMItem> _links;
        /// <summary>
        /// Items that may be deleted on the phone, keyed by GUID. Each value is the matching entry
        /// from SyncParams.AddedToPC, not the event's own item, so only items received by the PC
        /// during this run can be collected.
        /// </summary>
        private Dictionary<string, IMItem> _items;

        /// <summary>
        /// The MDS sync service, with NPMDSSynchronization_OnEvent listening to it.
        /// </summary>
        protected override IMSynchronization CreateSyncService()
        {
            MSynchronizationService service = new MSynchronizationServiceClass();
            // The handler is attached before the service is handed back, so events from the first
            // Synchronize call already reach this instance.
            service.OnEvent += new Nokia.MPlatform.MSynchronizationService.IMEventListener_OnEventEventHandler(NPMDSSynchronization_OnEvent);
            return service;
        }

        protected override bool PreAddItems(INPSyncDevice device, IMEnum items)
        {
            return true;
        }

        protected override bool PostAddItems(INPSyncDevice device, IMEnum items)
        {
            if (this._autoSyncRequired)
            {
                base.Synchronize(device, ENPSynchronizationDirection.Both, null);
            }
            this._autoSyncRequired = false;
            return true;
        }

        protected override IMEnum PreSynchronize(INPSyncDevice device, IMEnum syncSet)
        {
            object transferItem;
            // Status goes back to None before each run, so an earlier Completed or AbortedByPC
            // value does not carry into the new one.
            base.Status = ENPSynchronizationStatus.None;
            // Listeners get a progress event for the device with direction None before any item is
            // transferred.
            FireEvent(ENPSynchronizationEventType.SynchronizationProgress, NPSyncHelper.CreateProgressParam(device, ENPSynchronizationDirection.None, null));
            // New collections on every run keep links and items from a previous run out of this
            // run's delete decisions.
            this._links = new List<IMItem>();
            this._items = new Dictionary<string, IMItem>();
            // Caller-supplied seeds win. With no seeds, the device's transfer item from the base
            // is used instead, which is why transferItem is typed as object: it holds either an
            // IMEnum or an IMItem.
            if (syncSet != null)
            {
                transferItem = syncSet;
            }
            else
            {
                transferItem = base.GetTransferItem(device);
            }
             IMEnum preparedSet = base.PrepareSync(device, transferItem);
            // Runs after PrepareSync and rewrites the accepted types in the device's transfer
            // configuration before StartSynchronization reads SyncTransfer.
            this.PrepareTransferItem(device);
            this.ResetTimer();
            return preparedSet;
        }

        protected override void SetSynchronizationDirection(ENPSynchronizationDirection direction)
        {
            // Only the ToPC bit matters. Both (3 & 2 = 2) and ToPC turn receiving on, while
            // ToDevice (1 & 2 = 0) and None turn it off; sending is not set here.
            this._syncService.AllowReceive = (direction & ENPSynchronizationDirection.ToPC) == ENPSynchronizationDirection.ToPC;
        }

        protected override void StartSynchronization(INPSyncDevice device, IMEnum seeds)
        {
            try
            {
                NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "MDS Synchronization started");
                // Asynchronous with per-item remote deletes, plus NewCaptured when only captured
                // items are to be copied.
                int synchronizationFlags = (int)(EMSynchronizeFlags.EMSynchronizeFlags_Asyncronous | EMSynchronizeFlags.EMSynchronizeFlags_UseSetRemoteItemDelete);
                // CopyOnlycaptured adds the NewCaptured flag to the asynchronous and
                // per-item-delete flags set above.
                if (device.DeviceSettings.CopyOnlycaptured)
                {
                    synchronizationFlags |= (int)EMSynchronizeFlags.EMSynchronizeFlags_NewCaptured;
                }
                // The seeds argument is not forwarded; the service works from the device's
                // SyncTransfer and the accepted types written by PrepareTransferItem.
                this._syncService.Synchronize(device.SyncTransfer, null, synchronizationFlags);
            }
            catch (Exception excp)
            {
                // A failed start is only logged; it is not rethrown and Status is not changed
                // here.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(excp);
            }
        }

        protected override void FinishSynchronization()
        {
            NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "MDS Synchronization finished");
            // Received items are written to the data store first, so listeners that react to
            // SynchronizationFinished already see the updated latest list.
            this.ProcessReceivedItems();
            FireEvent(ENPSynchronizationEventType.SynchronizationFinished, base.GetSyncResult());
        }

        protected override bool ItemAdded(IMItem eventItem, EMClientSyncDirection direction)
        {
            // Unlike the other item handlers, the raw event item goes to the base without
            // unwrapping or a type check. Any direction other than ToPC or ToMC returns false.
            switch (direction)
            {
                case EMClientSyncDirection.ECSDToPC:
                    {
                        base.ItemReceived(eventItem);
                        return true;
                    }
                case EMClientSyncDirection.ECSDToMC:
                    {
                       base.ItemSent(eventItem);
                        return true;
                    }
            }
            return false;
        }

        protected override bool ItemDeleted(IMItem eventItem, EMClientSyncDirection direction)
        {
            IMItem item = null;
            // The affected item sits inside the event under the sync-event namespace. The as-cast
            // yields null when the value is not an IMItem, and the visual-type check below then
            // returns false.
            if (eventItem.Properties.KeyExists(ConstantsMC.NP_PROPERTY_ITEM, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT))
            {
                item = eventItem.Properties[ConstantsMC.NP_PROPERTY_ITEM, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT] as IMItem;
            }
            if ((item != null) && NPCTHelper.Instance.IsSupportedVisualType(item))
            {
                switch (direction)
                {
                    case EMClientSyncDirection.ECSDToPC:
                        {
                            // With no SyncParams the event still counts as handled and returns
                            // true, but nothing is recorded.
                            if (base.SyncParams != null)
                            {
                                base.SyncParams.DeletedFromPC.Add(item, Type.Missing);
                            }
                            return true;
                        }
                    case EMClientSyncDirection.ECSDToMC:
                        {
                            if (base.SyncParams != null)
                            {
                                base.SyncParams.DeletedFromMC.Add(item, Type.Missing);
                            }
                            return true;
                        }
                }
            }
            return false;
        }

        protected override bool ItemError(IMItem eventItem, EMClientSyncDirection direction)
        {
            IMItem item = null;
            if (eventItem.Properties.KeyExists(ConstantsMC.NP_PROPERTY_ITEM, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT))
            {
                item = eventItem.Properties[ConstantsMC.NP_PROPERTY_ITEM, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT] as IMItem;
            }
            if ((item != null) && NPCTHelper.Instance.IsSupportedVisualType(item))
            {
                switch (direction)
                {
                    case EMClientSyncDirection.ECSDToPC:
                        {
                            if (base.SyncParams != null)
                            {
                                base.SyncParams.FailedToPC.Add(item, Type.Missing);
                            }
                            return true;
                        }
                    case EMClientSyncDirection.ECSDToMC:
                        {
                            if (base.SyncParams != null)
                            {
                                base.SyncParams.FailedToMC.Add(item, Type.Missing);
                            }
                            return true;
                        }
                }
            }
            return false;
        }

        protected override bool ItemUpdated(IMItem eventItem, EMClientSyncDirection direction)
        {
            IMItem item = null;
            if (eventItem.Properties.KeyExists(ConstantsMC.NP_PROPERTY_ITEM, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT))
            {
                item = eventItem.Properties[ConstantsMC.NP_PROPERTY_ITEM, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT] as IMItem;
            }
            if ((item != null) && NPCTHelper.Instance.IsSupportedVisualType(item))
            {
                switch (direction)
                {
                    case EMClientSyncDirection.ECSDToPC:
                        {
                            if (base.SyncParams != null)
                            {
                                // CurrentItem and currentSyncDirection are set together with the
                                // UpdatedToPC entry, so the base sees which item is being updated
                                // and in which direction.
                                base.SyncParams.CurrentItem = item;
                                base.SyncParams.currentSyncDirection = ENPSynchronizationDirection.ToPC;
                                base.SyncParams.UpdatedToPC.Add(item, Type.Missing);
                            }
                            return true;
                        }
                    case EMClientSyncDirection.ECSDToMC:
                        {
                            if (base.SyncParams != null)
                            {
                                // Same as the ToPC case, but the direction is recorded as ToDevice
                                // and the item goes to UpdatedToMC.
                                base.SyncParams.CurrentItem = item;
                                base.SyncParams.currentSyncDirection = ENPSynchronizationDirection.ToDevice;
                                base.SyncParams.UpdatedToMC.Add(item, Type.Missing);
                            }
                            return true;
                        }
                }
            }
            return false;
        }

        protected override bool ItemIgnored(IMItem eventItem, EMClientSyncDirection direction)
        {
            IMItem item = null;
            if (eventItem.Properties.KeyExists(ConstantsMC.NP_PROPERTY_ITEM, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT))
            {
                item = eventItem.Properties[ConstantsMC.NP_PROPERTY_ITEM, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT] as IMItem;
            }
            if ((item != null) && NPCTHelper.Instance.IsSupportedVisualType(item))
            {
                switch (direction)
                {
                    case EMClientSyncDirection.ECSDToPC:
                        {
                            // Ignored items are recorded per direction in IgnoredFromPC or
                            // IgnoredFromMC; unsupported or missing items fall through to false.
                            if ((item != null) && (base.SyncParams != null))
                            {
                                base.SyncParams.IgnoredFromPC.Add(item, Type.Missing);
                            }
                            return true;
                        }
                    case EMClientSyncDirection.ECSDToMC:
                        {
                            if ((item != null) && (base.SyncParams != null))
                            {
                                base.SyncParams.IgnoredFromMC.Add(item, Type.Missing);
                            }
                            return true;
                        }
                }
            }
            return false;
        }

        protected override bool PreRemoveItems(INPSyncDevice device, IMEnum items)
        {
            return true;
        }

        protected override bool PostRemoveItems(INPSyncDevice device, IMEnum items)
        {
            return true;
        }

        protected override IMEnum PostSynchronize(INPSyncDevice device, IMEnum syncSet)
        {
            // Returns the set unchanged; no MDS-specific work follows synchronization.
            return syncSet;
        }

        /// <summary>
        /// Cancels any running sync, then drops the service reference. Each step swallows its own
        /// exceptions, so Dispose never throws and the second step runs even if cancelling fails.
        /// </summary>
        public void Dispose()
        {
            try
            {
                CancelSync();
            }
            catch (Exception) {}
            
            try
            {
                if (_syncService != null)
                {
                    _syncService = null;
                }
            }
            catch (Exception){}
        }

        #region Private Methods

        private bool AddAlbumsToSyncSet(INPSyncDevice device, IMItem item)
        {
            bool result = false;
            return result;
        }

        /// <summary>
        /// Collects only the image and video items from both AddedToPC and UpdatedToPC into one
        /// list. Does nothing when SyncParams is null.
        /// </summary>
        private void ProcessReceivedItems()
        {
            IMEnum list = new MEnumClass();
            if (base.SyncParams != null)
            {
                this.SetItemToLatestAlbum(base.SyncParams.AddedToPC, list);
                this.SetItemToLatestAlbum(base.SyncParams.UpdatedToPC, list);
                // The latest list is replaced only when at least one image or video arrived, so a
                // run that received nothing leaves the existing list alone.
                if ((list != null) && (list.Count > 0))
                {
                    MDataStoreUtils.ReplaceLatestImagesAndVideos(list, base._datastore);
                }
                this.SetAlbumProperties();
            }
        }

        /// <summary>
        /// Called once per item that the service asks about. Needs _links and _items from
        /// PreSynchronize and SyncParams from the base.
        /// </summary>
        private bool QueryRemoteItemDeleteHandler(IMItem eventItem)
        {
            if (eventItem.Properties.KeyExists(ConstantsMC.NP_PROPERTY_ITEM, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT))
            {
                IMItem syncItem = eventItem.Properties[ConstantsMC.NP_PROPERTY_ITEM, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT] as IMItem;
                // Links are kept whatever their GUID. Any other item is stored only once per GUID
                // and only when AddedToPC holds an item with the same GUID, found by a linear scan
                // per query.
                if ((syncItem != null) && NPCTHelper.IsLink(syncItem))
                {
                    this._links.Add(syncItem);
                }
                else if ((syncItem != null) && !this._items.ContainsKey(syncItem.GUID))
                {
                    foreach (IMItem item in base.SyncParams.AddedToPC)
                    {
                        if (item.GUID == syncItem.GUID)
                        {
                            this._items.Add(syncItem.GUID, item);
                            break;
                        }
                    }
                }
                // Returns true whenever the event carries an item property, even if nothing was
                // stored.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters. Album links are resolved first so their targets leave _items with
        /// NoDelete, the remaining items get their per-type mode, and the commit call comes
        /// last.
        /// </summary>
        private bool FlushRemoteItemDeleteHandler(IMItem eventItem)
        {
            // Albums go first so their targets leave _items before ItemRemoveItemDeleteHandler can
            // give them HardDelete.
            this.AlbumRemoveItemDeleteHandler();
            this.ItemRemoveItemDeleteHandler();
            // The null item with Flush applies all the per-item delete modes set just before.
            this._syncService.SetRemoteItemDelete(null, EMRemoteItemDeleteMode.EMRemoteItemDeleteMode_Flush);
            return true;
        }

        private void AlbumRemoveItemDeleteHandler()
        {
            foreach (IMItem item in this._links)
            {
                string key = item.Properties[ConstantsMC.NP_PROPERTY_FROMGUID, ConstantsMC.NP_NS_MPLATFORM] as string;
                if (this._items.ContainsKey(key))
                {
                    IMItem fromItem = this._items[key];
                    string itemType = fromItem.Properties[ConstantsMC.NP_PROPERTY_ITEM_TYPE, ConstantsMC.NP_NS_MPLATFORM] as string;
                    if (itemType == ConstantsMC.NP_MIME_ALBUM)
                    {
                        string toGuid = item.Properties[ConstantsMC.NP_PROPERTY_TOGUID, ConstantsMC.NP_NS_MPLATFORM] as string;
                        if (this._items.ContainsKey(toGuid))
                        {
                            IMItem toItem = this._items[toGuid];
                            // SetRemoteItemDelete takes the concrete MItem, so the interface
                            // reference is cast.
                            this._syncService.SetRemoteItemDelete((MItem)toItem, EMRemoteItemDeleteMode.EMRemoteItemDeleteMode_NoDelete);
                            this._items.Remove(toGuid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each collected item defaults to NoDelete. It becomes HardDelete only when the device
        /// settings ask for its type to be removed from the phone.
        /// </summary>
        private void ItemRemoveItemDeleteHandler()
        {
            foreach (IMItem item in this._items.Values)
            {
                EMRemoteItemDeleteMode eRemoveMode = EMRemoteItemDeleteMode.EMRemoteItemDeleteMode_NoDelete;
                if (NPCTHelper.Instance.IsSupportedVisualType(item))
                {
                    string mimeType = item.Properties[ConstantsMC.NP_PROPERTY_ITEM_TYPE, ConstantsMC.NP_NS_MPLATFORM] as string;
                    // The schema type picks the rule. Image uses the Images flag, Message uses MMS
                    // or SMS by exact MIME type, and Video uses Videos; any other schema keeps
                    // NoDelete. Example: with RemoveItemTypesFromMC = Images | Videos, an image
                    // gets HardDelete and an SMS keeps NoDelete.
                    string schemaType = NPCTHelper.Instance.MimeTypeToSchemaType[mimeType];
                    if (schemaType != null)
                    {
                        if (!(schemaType == "Image"))
                        {
                            if (schemaType == "Message")
                            {
                                if ((mimeType == ConstantsMC.NP_MIME_MMS) && this.ItemNeedToBeRemoved(base.SyncParams.syncDev, UserSettingsMC.ENPItemTypeFlags.MMS))
                                {
                                    eRemoveMode = EMRemoteItemDeleteMode.EMRemoteItemDeleteMode_HardDelete;
                                }
                                else if ((mimeType == ConstantsMC.NP_MIME_SMS) && this.ItemNeedToBeRemoved(base.SyncParams.syncDev, UserSettingsMC.ENPItemTypeFlags.SMS))
                                {
                                    eRemoveMode = EMRemoteItemDeleteMode.EMRemoteItemDeleteMode_HardDelete;
                                }
                            }
                            else if (schemaType == "Video")
                            {
                                if (this.ItemNeedToBeRemoved(base.SyncParams.syncDev, UserSettingsMC.ENPItemTypeFlags.Videos))
                                {
                                    eRemoveMode = EMRemoteItemDeleteMode.EMRemoteItemDeleteMode_HardDelete;
                                }
                            }
                        }
                        else if (this.ItemNeedToBeRemoved(base.SyncParams.syncDev, UserSettingsMC.ENPItemTypeFlags.Images))
                        {
                            eRemoveMode = EMRemoteItemDeleteMode.EMRemoteItemDeleteMode_HardDelete;
                        }
                    }
                }
                // A failure on one item is logged and the loop goes on with the next item, so one
                // bad item does not stop the rest from getting their modes.
                try
                {
                    this._syncService.SetRemoteItemDelete((MItem)item, eRemoveMode);
                }
                catch (Exception exception)
                {
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exception);
                }
            }
        }

        private bool ItemNeedToBeRemoved(INPSyncDevice dev, UserSettingsMC.ENPItemTypeFlags itemType)
        {
            // True only when every bit of itemType is set in the removal settings; for a single
            // flag this is a plain has-flag test.
            return ((dev.DeviceSettings.RemoveItemTypesFromMC & itemType) == itemType);
        }

        /// <summary>
        /// Adds each item whose schema type is Image or Video to results; messages and other types
        /// are skipped.
        /// </summary>
        private void SetItemToLatestAlbum(IMEnum items, IMEnum results)
        {
            foreach (IMItem item in items)
            {
                bool isImageOrVideo = NPCTHelper.Instance.IsItemOfSchemaType(item, "Image");
                isImageOrVideo |= NPCTHelper.Instance.IsItemOfSchemaType(item, "Video");
                if (isImageOrVideo)
                {
                    results.Add(item, Type.Missing);
                }
            }
        }

        private void SetAlbumProperties()
        {
            IMEnum items = new MEnumClass();
            IMEnum albums = new MEnumClass();
        }

        private void SetSyncAlbumProperties(IMItem album, MDSConstants.ENPSynchAlbumTypes type)
        {
            if ((album != null) && (SyncParams != null) && (SyncParams.syncDev != null))
            {
                album.Properties[MDSConstants.ifile_guid_Imei_mce, ConstantsMC.NP_EXTENSION_NAMESPACE_MRDS] = SyncParams.syncDev.SerialNumber;
                album.Properties[MDSConstants.ifile_guid_AlbumType_mce, ConstantsMC.NP_EXTENSION_NAMESPACE_MRDS] = type;
                album.Properties[MDSConstants.ifile_guid_DeviceName_mce, ConstantsMC.NP_EXTENSION_NAMESPACE_MRDS] = SyncParams.syncDev.Name;
            }
        }

        /// <summary>
        /// Rebuilds the accepted types from the device's original list. Visual types are kept only
        /// when their item-type flag is set in CopyItemTypesFromMC, supported non-visual types are
        /// always kept, and anything else is dropped. If OriginalAcceptedTypes is null, the
        /// configuration is left untouched.
        /// </summary>
        private void PrepareTransferItem(INPSyncDevice dev)
        {
            List<string> list = new List<string>();
            string[] acceptedTypes = dev.OriginalAcceptedTypes;
            if (acceptedTypes != null)
            {
                foreach (string type in acceptedTypes)
                {
                    string schemaType;
                    if (NPCTHelper.Instance.IsSupportedVisualType(type))
                    {
                        // Example: the original list holds an image type, a video type and the MMS
                        // type, and CopyItemTypesFromMC has only Images set. Only the image type
                        // is written back.
                        schemaType = NPCTHelper.Instance.MimeTypeToSchemaType[type];
                        if (schemaType != null)
                        {
                            if (!(schemaType == "Image"))
                            {
                                if (schemaType == "Video")
                                {
                                    if (this.IsItemTypeFlagSet(dev.DeviceSettings.CopyItemTypesFromMC, UserSettingsMC.ENPItemTypeFlags.Videos))
                                    {
                                        list.Add(type);
                                    }
                                }
                                else if (schemaType == "Message")
                                {
                                    string messageType;
                                    if ((messageType = type) == null)
                                    {
                                        continue;
                                    }
                                    if (!(messageType == ConstantsMC.NP_MIME_MMS))
                                    {
                                        // SMS and VMG types are both governed by the SMS flag; any
                                        // other message MIME type is dropped.
                                        if ((messageType == ConstantsMC.NP_MIME_SMS) || (messageType == ConstantsMC.NP_MIME_VMG))
                                        {
                                            if (this.IsItemTypeFlagSet(dev.DeviceSettings.CopyItemTypesFromMC, UserSettingsMC.ENPItemTypeFlags.SMS))
                                            {
                                                list.Add(type);
                                            }
                                        }
                                    }
                                    else if (this.IsItemTypeFlagSet(dev.DeviceSettings.CopyItemTypesFromMC, UserSettingsMC.ENPItemTypeFlags.MMS))
                                    {
                                        list.Add(type);
                                    }
                                }
                            }
                            else if (this.IsItemTypeFlagSet(dev.DeviceSettings.CopyItemTypesFromMC, UserSettingsMC.ENPItemTypeFlags.Images))
                            {
                                list.Add(type);
                            }
                        }
                    }
                    else if (NPCTHelper.Instance.IsSupportedNonVisualType(type))
                    {
                        list.Add(type);
                    }
                }
                // The filtered array replaces the accepted-types property in the transfer
                // configuration's namespace.
                dev.SyncTransferInfo.Configuration.Properties[ConstantsMC.NP_PROPERTY_ACCEPTED_TYPES, ConstantsMC.NP_NS_MPLATFORM_TRANSFER_CONFIG] = list.ToArray();
            }
        }

        /// <summary>
        /// Same all-bits rule as ItemNeedToBeRemoved, applied to the copy settings.
        /// </summary>
        private bool IsItemTypeFlagSet(UserSettingsMC.ENPItemTypeFlags types, UserSettingsMC.ENPItemTypeFlags compare)
        {
            return ((types & compare) == compare);
        }

        private void NPMDSSynchronization_OnEvent(object piEvent)
        {
            // The event object is cast directly, so a non-IMItem event throws InvalidCastException
            // here.
            IMItem eventItem = (IMItem) piEvent;
            string type = "";
            // An event without a type property is not dispatched; it only reaches the final debug
            // log with an empty type.
            if (eventItem.Properties.KeyExists(ConstantsMC.NP_PROPERTY_TYPE, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT))
            {
                EMSyncEventType eventType = (EMSyncEventType)eventItem.Properties[ConstantsMC.NP_PROPERTY_TYPE, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT];
                // Progress events are frequent, so they skip the detailed dump but are still
                // dispatched below.
                if (eventType != EMSyncEventType.EMSyncEventType_Progress)
                {
                    StringBuilder builder = new StringBuilder();
                    builder.AppendFormat("status = {0}\n", eventType);
                    if ((eventItem.GUID != null) && (eventItem.GUID.Length > 0))
                    {
                        builder.AppendFormat("\t{0}\n", eventItem.GUID);
                    }
                    foreach (IMProperty property in eventItem.Properties)
                    {
                        bool dumpProperty;
                        dumpProperty = true;
                        string propertyNamespace = property.Namespace;
                        // The sync-event Type and Item properties are left out of the general
                        // dump; the type is printed on the status line and the inner item is
                        // printed in its own block below.
                        if ((propertyNamespace != null) && (propertyNamespace == ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT))
                        {
                            string propertyName;
                            if (((propertyName = property.Name) != null) && ((propertyName == ConstantsMC.NP_PROPERTY_TYPE) || (propertyName == ConstantsMC.NP_PROPERTY_ITEM)))
                            {
                                dumpProperty = false;
                            }
                        }
                        if (dumpProperty)
                        {
                            builder.AppendFormat("\t\t{0}\t{1}\t{2}\n", property.Namespace, property.Name, property.Value);
                        }
                    }
                    if (eventItem.Properties.KeyExists(ConstantsMC.NP_PROPERTY_ITEM, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT))
                    {
                        IMItem syncItem = eventItem.Properties[ConstantsMC.NP_PROPERTY_ITEM, ConstantsMC.NP_NS_MPLATFORM_SYNC_EVENT] as IMItem;
                        if (syncItem != null)
                        {
                            builder.AppendFormat("\t\tItem - {0}\n", syncItem.GUID);
                            foreach (IMProperty property in syncItem.Properties)
                            {
                                builder.AppendFormat("\t\t\t{0}\t{1}\t{2}\n", property.Namespace, property.Name, property.Value);
                            }
                            NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, builder.ToString());

                        }
                    }
                    NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, builder.ToString());
                }
                // Only the two remote-delete events are handled in this class; every other type,
                // including progress, goes to the base handler.
                switch (eventType)
                {
                    case EMSyncEventType.EMSyncEventType_QueryRemoteItemDelete:
                        this.QueryRemoteItemDeleteHandler(eventItem);
                        break;

                    case EMSyncEventType.EMSyncEventType_FlushRemoteItemDelete:
                        this.FlushRemoteItemDeleteHandler(eventItem);
                        break;

                    default:
                        this.HandleSynchronizationEvent(eventType, eventItem);
                        break;
                }
                type = eventType.ToString();
            }
            // Guarded by the logging level, so the event is not formatted when debug logging is
            // off.
            if (NPLoggingHelper.LoggingLevel >= NPLoggingHelper.ENPLoggingLevel.Debug)
            {
                NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Debug, "MDS Synch event (" + type + "): \n{0}", eventItem);
            }
        }

        #endregion

        #region INPSynchronizationManager Members

        /// <summary>
        /// True only when the base reports a running sync and the given device is the same
        /// reference as SyncParams.syncDev. With no SyncParams it returns false.
        /// </summary>
        public bool IsDeviceSynchronizing(INPSyncDevice device)
        {
            bool deviceSynchronizing = false;
            if (SyncParams != null)
            {
                deviceSynchronizing = this.IsSynchronizing && (SyncParams.syncDev == device);
            }
            return deviceSynchronizing;
        }

        /// <summary>
        /// Does nothing unless a sync is running. An Abort failure is only logged; the status is
        /// still set to AbortedByPC and FinishSynchronization still runs, so listeners get
        /// SynchronizationFinished after a cancel.
        /// </summary>
        public void CancelSync()
        {
            if (IsSynchronizing)
            {
                try
                {
                    this._syncService.Abort();
                }
                catch (Exception excp)
                {
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(excp);
                }
                Status = ENPSynchronizationStatus.AbortedByPC;
                FinishSynchronization();
            }
        }

        #endregion
    }
}
