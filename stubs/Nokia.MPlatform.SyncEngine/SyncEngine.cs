// Stand-in for the native MPlatform synchronization services (the 2.x service and the
// synchronization service behind Nokia.MPlatform.MSynchronizationService): a two-way file sync
// between the photo store and a phone's transfer. Receiving adds the phone's files that are not
// yet in the store; sending copies the items linked ("related") from the phone's transfer item to
// the phone (their transcoded copies, when the sync had them transcoded at the transcode server). Events go out in the sync event namespace as the services raise them.
using System;
using System.Collections.Generic;
using System.Threading;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MTransfer;
using Nokia.MPlatform.TranscodeEngine;

namespace Nokia.MPlatform.SyncEngine
{
    public class SyncEngine
    {
        public const string EventNs = "http://www.nokia.com/Me2e/ns/sync#event";
        public const string SyncNs = "http://www.nokia.com/Me2e/ns/sync";
        private const string MdeNs = "http://sw.nokia.com/MdE";
        private const string TransferItemSchema = "SyncTransfer";
        // Event types (EMSyncEventType).
        private const int Completed = 1, Progress = 2, Error = 3, Aborted = 4, QueryRemoteItemDelete = 5,
            FlushRemoteItemDelete = 6, ItemAddedPC = 7, ItemAddedTransfer = 12, ItemErrorTransfer = 16;
        // Synchronize flags (EMSynchronizeFlags) and delete modes (EMRemoteItemDeleteMode).
        private const int FlagAsynchronous = 1, FlagUseSetRemoteItemDelete = 2, HardDelete = 2, SoftDelete = 3, Flush = 4;

        private readonly Action<object> _raise;
        private IMDataStore _ds;
        private IMTransfer _transfer;
        private volatile bool _aborted;
        private readonly Dictionary<string, IMItem> _received = new Dictionary<string, IMItem>();
        private readonly List<IMItem> _toDelete = new List<IMItem>();
        private static readonly Dictionary<string, string> _transcoded = new Dictionary<string, string>();

        /// <param name="raise">Raises an event item to the service's listeners.</param>
        public SyncEngine(Action<object> raise)
        {
            _raise = raise;
        }

        public bool AllowReceive { get; set; }

        public void Init(IMDataStore ds)
        {
            _ds = ds;
        }

        /// <summary>The store item that stands for the phone's transfer, made on first use.</summary>
        public MItem GetTransferItem(IMTransfer transfer)
        {
            return GetTransferItemFromUID(((IMTransferInfo)transfer).UID, ((IMTransferInfo)transfer).Name);
        }

        public MItem GetTransferItemFromUID(string uid, string name = null)
        {
            foreach (IMItem item in _ds.Get(TransferItemSchema, "", ""))
            {
                if (uid == item.Properties["UID", SyncNs] as string)
                    return (MItem)item;
            }
            MItem created = new MItemClass();
            created.SchemaType = TransferItemSchema;
            created.Properties["UID", SyncNs] = uid;
            created.Properties["Title", MdeNs] = name ?? uid;
            return (MItem)_ds.Add(created, Type.Missing);
        }

        /// <summary>The items of the enum that are in the transfer item's sync set.</summary>
        public MEnum CreateSyncSubset(IMItem transferItem, IMEnum items)
        {
            List<string> linked = LinkedGuids(transferItem);
            MEnum subset = new MEnumClass();
            foreach (IMItem item in items)
            {
                if (linked.Contains(item.GUID))
                    subset.Add(item, Type.Missing);
            }
            return subset;
        }

        /// <summary>
        /// First pass: the phone plays everything, so no item must be transcoded. Second pass:
        /// items given a TranscodeToFormat are queued at the transcode server, their job ID goes on
        /// the item, and the transcoded file is what a later sync sends.
        /// </summary>
        public MEnum PrepareForSynchronize(IMTransfer transfer, IMEnum items)
        {
            MEnum prepared = new MEnumClass();
            foreach (IMItem item in items)
            {
                object format = item.Properties["TranscodeToFormat", TranscodeServer.Ns];
                string uri = item.Properties["URI", MdeNs] as string;
                if (format != null && uri != null)
                {
                    TranscodeJob job = new TranscodeJob { InFile = uri, Format = Convert.ToUInt32(format) };
                    string folder = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SyncEngine"), item.GUID.Trim('{', '}'));
                    job.OutFile = System.IO.Path.Combine(folder, System.IO.Path.GetFileNameWithoutExtension(uri) + (job.OutType == 1 ? ".mp4" : System.IO.Path.GetExtension(uri)));
                    _transcoded[item.GUID] = job.OutFile;
                    item.Properties["TranscodingJobID", SyncNs] = TranscodeServer.Instance.Add(job, item);
                }
                else
                {
                    item.Properties["MustBeTranscoded", TranscodeServer.Ns] = false;
                }
                prepared.Add(item, Type.Missing);
            }
            return prepared;
        }

        public void Synchronize(IMTransfer transfer, IMEnum seeds, int flags)
        {
            _transfer = transfer;
            _aborted = false;
            if ((flags & FlagAsynchronous) != 0)
                new Thread(() => Run(seeds, flags)) { IsBackground = true }.Start();
            else
                Run(seeds, flags);
        }

        public void Abort()
        {
            _aborted = true;
            if (_transfer != null)
                _transfer.Abort(Type.Missing);
        }

        /// <summary>
        /// Remembers the delete mode of a received item; a null item with Flush deletes from the
        /// phone those marked for deletion.
        /// </summary>
        public void SetRemoteItemDelete(IMItem item, int mode)
        {
            if (item != null && (mode == HardDelete || mode == SoftDelete))
            {
                _toDelete.Add(item);
            }
            else if (item == null && mode == Flush)
            {
                MEnum phoneItems = new MEnumClass();
                foreach (IMItem deleted in _toDelete)
                {
                    IMItem received;
                    if (deleted.GUID != null && _received.TryGetValue(deleted.GUID, out received))
                        phoneItems.Add(received, Type.Missing);
                }
                _toDelete.Clear();
                if (phoneItems.Count > 0)
                    _transfer.Delete(phoneItems, Type.Missing);
            }
        }

        /// <summary>Puts the item in the transfer item's sync set.</summary>
        public int Add(IMItem item, IMItem transferItem)
        {
            MItem link = new MItemClass();
            link.SchemaType = "Link";
            link.Properties["FromGUID", MdeNs] = transferItem.GUID;
            link.Properties["ToGUID", MdeNs] = item.GUID;
            link.Properties["Relation", MdeNs] = "related";
            _ds.Add(link, Type.Missing);
            return 1;
        }

        /// <summary>The left item with the right item's properties over it.</summary>
        public MItem MergeItems(IMItem left, IMItem right)
        {
            MItem merged = left.Clone();
            foreach (IMProperty p in right.Properties)
                merged.Properties[p.Name, p.Namespace] = p.Value;
            return merged;
        }

        public void SetItemSyncState(IMItem transferItem, IMItem item, DateTime sync)
        {
            item.Properties["LastSync", SyncNs] = sync;
            _ds.Update(item, Type.Missing);
        }

        private void Run(IMEnum seeds, int flags)
        {
            try
            {
                _received.Clear();
                RaiseEvent(Progress, null, 0, 2);
                if (AllowReceive)
                    Receive((flags & FlagUseSetRemoteItemDelete) != 0);
                RaiseEvent(Progress, null, 1, 2);
                if (!_aborted)
                    Send(seeds);
                RaiseEvent(_aborted ? Aborted : Completed, null, 2, 2);
            }
            catch (Exception e)
            {
                MItem error = Event(Error, null, 0, 0);
                error.Properties["ErrorXML", EventNs] = "<error>" + System.Security.SecurityElement.Escape(e.Message) + "</error>";
                _raise(error);
            }
        }

        /// <summary>
        /// Adds the phone's files that the store does not hold yet (by their path on the phone),
        /// moved into the store's folders for their types (the sync folders).
        /// </summary>
        private void Receive(bool queryDeletes)
        {
            List<string> known = new List<string>();
            foreach (IMItem item in _ds.Get("Item", "", ""))
            {
                string path = item.Properties["StoragePath", SyncNs] as string;
                if (path != null)
                    known.Add(path);
            }
            // Only the types the transfer accepts are received.
            MEnum accepted = new MEnumClass();
            foreach (string type in ((IMTransferInfo)_transfer).AcceptedTypes as string[] ?? new string[0])
                accepted.Add(type, Type.Missing);
            MEnum fresh = new MEnumClass();
            foreach (IMItem item in _transfer.Enum(0, accepted))
            {
                if (!known.Contains(item.Properties[MTransferConstants.TRANSFER_ITEM_PROPERTY_STORAGEPATH, MTransferConstants.TRANSFER_ITEM_NS] as string))
                    fresh.Add(item, Type.Missing);
            }
            foreach (IMItem fetched in _transfer.Fetch(fresh, Type.Missing))
            {
                if (_aborted)
                    return;
                string path = fetched.Properties[MTransferConstants.TRANSFER_ITEM_PROPERTY_STORAGEPATH, MTransferConstants.TRANSFER_ITEM_NS] as string;
                MItem item = fetched.Clone();
                item.Properties.Remove(MTransferConstants.TRANSFER_ITEM_PROPERTY_STORAGEPATH, MTransferConstants.TRANSFER_ITEM_NS);
                item.Properties["StoragePath", SyncNs] = path;
                IMItem added = (IMItem)_ds.Add(item, (int)EMDataStoreAddFlags.EMDataStoreAddFlags_MoveFiles);
                _received[added.GUID] = fetched;
                RaiseEvent(ItemAddedPC, added, 0, 0);
            }
            if (queryDeletes)
            {
                foreach (string guid in new List<string>(_received.Keys))
                {
                    MItem query = new MItemClass();
                    query.GUID = guid;
                    RaiseEvent(QueryRemoteItemDelete, query, 0, 0);
                }
                RaiseEvent(FlushRemoteItemDelete, null, 0, 0);
            }
        }

        /// <summary>
        /// Sends the items of the sync set (the seeds, or the transfer item's links) not sent before,
        /// and raises ItemErrorTransfer for each whose file is gone.
        /// </summary>
        private void Send(IMEnum seeds)
        {
            List<string> guids = new List<string>();
            foreach (object seed in seeds ?? new MEnumClass())
            {
                IMItem item = seed as IMItem;
                if (item != null && item.SchemaType == TransferItemSchema)
                    guids.AddRange(LinkedGuids(item));
                else if (item != null)
                    guids.Add(item.GUID);
            }
            if (seeds == null)
                guids.AddRange(LinkedGuids(GetTransferItem(_transfer)));
            MEnum toSend = new MEnumClass();
            foreach (IMItem item in _ds.Get("Item", "", ""))
            {
                if (guids.Contains(item.GUID) && item.Properties["SentTo", SyncNs] as string != ((IMTransferInfo)_transfer).UID && item.Properties["URI", MdeNs] != null)
                    toSend.Add(item, Type.Missing);
            }
            MEnum files = new MEnumClass();
            List<IMItem> sent = new List<IMItem>();
            List<IMItem> sentFiles = new List<IMItem>();
            foreach (IMItem item in toSend)
            {
                string transcoded;
                MItem file = item.Clone();
                if (_transcoded.TryGetValue(item.GUID, out transcoded) && System.IO.File.Exists(transcoded))
                    file.Properties["URI", MdeNs] = transcoded;
                // A marked item whose file is gone fails alone; the others are sent.
                if (!System.IO.File.Exists(file.Properties["URI", MdeNs] as string))
                {
                    RaiseEvent(ItemErrorTransfer, item, 0, 0);
                    continue;
                }
                files.Add(file, Type.Missing);
                sent.Add(item);
                sentFiles.Add(file);
            }
            if (files.Count == 0)
                return;
            _transfer.Send(files, Type.Missing);
            for (int i = 0; i < sent.Count; i++)
            {
                IMItem item = sent[i];
                item.Properties["SentTo", SyncNs] = ((IMTransferInfo)_transfer).UID;
                // The file on the phone is this item's, so a later sync does not receive it again.
                item.Properties["StoragePath", SyncNs] = sentFiles[i].Properties[MTransferConstants.TRANSFER_ITEM_PROPERTY_STORAGEPATH, MTransferConstants.TRANSFER_ITEM_NS];
                _ds.Update(item, Type.Missing);
                RaiseEvent(ItemAddedTransfer, item, 0, 0);
            }
        }

        private List<string> LinkedGuids(IMItem transferItem)
        {
            List<string> guids = new List<string>();
            foreach (IMItem link in _ds.Get("Link", "", ""))
            {
                if (transferItem.GUID == link.Properties["FromGUID", MdeNs] as string)
                    guids.Add(link.Properties["ToGUID", MdeNs] as string);
            }
            return guids;
        }

        private void RaiseEvent(int type, IMItem item, int done, int total)
        {
            _raise(Event(type, item, done, total));
        }

        private static MItem Event(int type, IMItem item, int done, int total)
        {
            MItem e = new MItemClass();
            e.Properties["Type", EventNs] = type;
            if (item != null)
                e.Properties["Item", EventNs] = item;
            if (total > 0)
            {
                e.Properties["Done", EventNs] = done;
                e.Properties["Total", EventNs] = total;
            }
            return e;
        }
    }
}
