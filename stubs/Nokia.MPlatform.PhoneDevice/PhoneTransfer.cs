// Stand-in for one transfer of a phone (its storage or its sync connection): files are listed,
// copied to the PC, deleted and sent within the phone's folder, with the transfer events the
// plug-ins raise.
using System;
using System.Collections.Generic;
using System.IO;
using MDataStoreEngine;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MTransfer;

namespace Nokia.MPlatform.PhoneDevice
{
    public class PhoneTransfer : IMTransfer, IMTransferInfo, IMTransferInfo2, IMEventListener_Event
    {
        public const string ConfigFileName = "phone.xml";
        private const string CfgNs = MTransferConstants.TRANSFER_CONFIG_NS;
        private const string ItemNs = MTransferConstants.TRANSFER_ITEM_NS;
        private const string EventNs = MTransferConstants.TRANSFER_EVENT_NS;
        private const string MdeNs = "http://sw.nokia.com/MdE";

        private readonly string _folder;
        private readonly MItem _config;
        private volatile bool _aborted;

        public event IMEventListener_OnEventEventHandler OnEvent;

        public PhoneTransfer(string folder, MItem phoneConfig, string type)
        {
            _folder = Path.GetFullPath(folder);
            _config = phoneConfig.Clone();
            string serial = _config.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_SERIALNUMBER, CfgNs] as string ?? Path.GetFileName(_folder);
            _config.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_SERIALNUMBER, CfgNs] = serial;
            _config.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_TRANSFERTYPE, CfgNs] = type;
            _config.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_TRANSFERUID, CfgNs] = serial + "-" + type;
            if (!_config.Properties.KeyExists(MTransferConstants.TRANSFER_CONFIG_PROPERTY_NAME, CfgNs))
                _config.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_NAME, CfgNs] = Path.GetFileName(_folder);
            if (!_config.Properties.KeyExists(MTransferConstants.TRANSFER_CONFIG_PROPERTY_ACCEPTEDTYPES, CfgNs))
                _config.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_ACCEPTEDTYPES, CfgNs] = new List<string>(FileMetadata.MimeTypes.Values).ToArray();
            Refresh(null);
        }

        public object AcceptedTypes { get { return _config.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_ACCEPTEDTYPES, CfgNs]; } }
        public MItem Configuration { get { return _config; } }
        public string Name { get { return _config.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_NAME, CfgNs] as string; } }
        public string Type { get { return _config.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_TRANSFERTYPE, CfgNs] as string; } }
        public string UID { get { return _config.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_TRANSFERUID, CfgNs] as string; } }
        public bool AllowReceive { set { } }

        /// <summary>Reads the phone's memories (its sub folders) into the Storages config.</summary>
        public void Refresh(object nFlags)
        {
            MEnum storages = new MEnumClass();
            foreach (string dir in Directory.GetDirectories(_folder))
            {
                MItem storage = new MItemClass();
                storage.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_STORAGEID, CfgNs] = Path.GetFileName(dir);
                storage.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_STORAGENAME, CfgNs] = Path.GetFileName(dir);
                storages.Add(storage, System.Type.Missing);
            }
            _config.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_STORAGES, CfgNs] = storages;
            _config.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_NUMBEROFSTORAGES, CfgNs] = storages.Count;
        }

        /// <summary>
        /// The phone's files as items (StoragePath, ItemType, Size, Title), with the filter enum
        /// of MIME types when given, and the sub folders unless EMTransferEnum_NonRecursive.
        /// </summary>
        public MEnum Enum(object nFlags, object piFilterEnum)
        {
            _aborted = false;
            int flags = nFlags is int ? (int)nFlags : 0;
            List<string> filter = new List<string>();
            if (piFilterEnum is IMEnum)
            {
                foreach (object mime in (IMEnum)piFilterEnum)
                    filter.Add(mime as string);
            }
            MEnum result = new MEnumClass();
            SearchOption option = (flags & (int)EMTransferEnumFlags.EMTransferEnum_NonRecursive) != 0 ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories;
            foreach (string dir in Directory.GetDirectories(_folder))
            {
                foreach (string file in Directory.GetFiles(dir, "*", option))
                {
                    string mime = FileMetadata.MimeOf(file);
                    if (filter.Count > 0 && !filter.Contains(mime))
                        continue;
                    MItem item = new MItemClass();
                    item.SchemaType = SchemaOf(mime);
                    item.Properties[MTransferConstants.TRANSFER_ITEM_PROPERTY_STORAGEPATH, ItemNs] = file;
                    item.Properties["ItemType", MdeNs] = mime;
                    item.Properties["Size", MdeNs] = (int)new FileInfo(file).Length;
                    item.Properties["Title", MdeNs] = Path.GetFileNameWithoutExtension(file);
                    result.Add(item, System.Type.Missing);
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the items' files to the PC (a temporary folder per phone) and returns the items
        /// with their local URI. Stops when aborted.
        /// </summary>
        public MEnum Fetch(MEnum piItems, object nFlags)
        {
            MEnum result = new MEnumClass();
            string target = Path.Combine(Path.Combine(Path.GetTempPath(), "PhoneDevice"), UID);
            int done = 0;
            foreach (IMItem item in piItems)
            {
                if (_aborted)
                {
                    Raise(EMTransferEventType.EMTransferEventType_Aborted, null, 0, 0);
                    break;
                }
                string source = PathInPhone(item);
                string local = Path.Combine(target, source.Substring(_folder.Length).TrimStart(Path.DirectorySeparatorChar, '/'));
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                File.Copy(source, local, true);
                MItem fetched = item.Clone();
                fetched.Properties["URI", MdeNs] = local;
                result.Add(fetched, System.Type.Missing);
                Raise(EMTransferEventType.EMTransferEventType_ItemReceived, fetched, 0, 0);
                Raise(EMTransferEventType.EMTransferEventType_Progress, null, ++done, piItems.Count);
            }
            return result;
        }

        /// <summary>Deletes the items' files (by StoragePath) from the phone.</summary>
        public void Delete(MEnum piItems, object nFlags)
        {
            foreach (IMItem item in piItems)
            {
                string path = PathInPhone(item);
                if (File.Exists(path))
                {
                    File.Delete(path);
                    Raise(EMTransferEventType.EMTransferEventType_ItemDeleted, (MItem)item, 0, 0);
                }
            }
        }

        /// <summary>
        /// Copies the items' files (MdE URI) to the target memory of the phone, and sets on each
        /// item its file's place on the phone (StoragePath, as Enum gives it).
        /// </summary>
        public void Send(MEnum piItems, object nFlags)
        {
            string storage = _config.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_TARGETSTORAGEID, CfgNs] as string;
            string[] dirs = Directory.GetDirectories(_folder);
            string target = storage != null ? Path.Combine(_folder, storage) : dirs.Length > 0 ? dirs[0] : _folder;
            Directory.CreateDirectory(target);
            foreach (IMItem item in piItems)
            {
                string uri = item.Properties["URI", MdeNs] as string;
                string sent = Path.Combine(target, Path.GetFileName(uri));
                File.Copy(uri, sent, true);
                item.Properties[MTransferConstants.TRANSFER_ITEM_PROPERTY_STORAGEPATH, ItemNs] = sent;
                Raise(EMTransferEventType.EMTransferEventType_ItemSent, (MItem)item, 0, 0);
            }
            Raise(EMTransferEventType.EMTransferEventType_Completed, null, 0, 0);
        }

        public void Abort(object nFlags)
        {
            _aborted = true;
        }

        public bool QueryCapability(int nCapability)
        {
            return nCapability == (int)EMTransferCapability.EMTransferCapability_EnumAndFetch ||
                   nCapability == (int)EMTransferCapability.EMTransferCapability_Delete;
        }

        public void SetItemStatus(MEnum pItems, object nStatusArray)
        {
        }

        private static string SchemaOf(string mime)
        {
            if (mime.StartsWith("image/")) return "Image";
            if (mime.StartsWith("video/")) return "Video";
            if (mime.StartsWith("audio/")) return "Audio";
            return "Item";
        }

        /// <summary>The item's StoragePath, which must lie inside the phone's folder.</summary>
        private string PathInPhone(IMItem item)
        {
            string path = Path.GetFullPath((string)item.Properties[MTransferConstants.TRANSFER_ITEM_PROPERTY_STORAGEPATH, ItemNs]);
            if (!path.StartsWith(_folder + Path.DirectorySeparatorChar))
                throw new ArgumentException("Not a file of this phone: " + path);
            return path;
        }

        private void Raise(EMTransferEventType type, MItem item, int done, int total)
        {
            IMEventListener_OnEventEventHandler handler = OnEvent;
            if (handler == null)
                return;
            MItem e = new MItemClass();
            e.Properties[MTransferConstants.TRANSFER_EVENT_PROPERTY_EVENTTYPE, EventNs] = (int)type;
            e.Properties[MTransferConstants.TRANSFER_EVENT_PROPERTY_TRANSFERUID, EventNs] = UID;
            if (item != null)
                e.Properties[MTransferConstants.TRANSFER_EVENT_PROPERTY_ITEM, EventNs] = item;
            if (total > 0)
            {
                e.Properties[MTransferConstants.TRANSFER_PROGRESS_PROPERTY_DONE, EventNs] = done;
                e.Properties[MTransferConstants.TRANSFER_PROGRESS_PROPERTY_TOTAL, EventNs] = total;
            }
            handler(e);
        }
    }
}
