/*
 * Keeps a per-import list of items, each with a status and identified by its original URL, and
 * answers summary questions about that list. Import callbacks add or update items:
 * ItemWaitingForCommit, ItemImportFailed and ItemImportDuplicate record each file, and
 * TransactionOk or TransactionFailed then move every waiting item of one transaction id to
 * Imported or Rollbacked. MarkPendingAsFailed turns whatever is still waiting or rolled back into
 * Failed. Readers then build fresh lists of guids, URLs or items, or counts and flags from the
 * statuses. Every member except ImportItems holds a lock on the list object itself while it reads
 * or changes it.
 */
using System.Collections.Generic;
using System.Linq;

using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.Controllers
{
    public class ImportStatusController
    {
        /// <summary>
        /// The list object doubles as the lock for every reader and writer below, so it is created
        /// once in the constructor and never replaced.
        /// </summary>
        private List<ImportItem> _importitems = null;

        public ImportStatusController()
        {
            _importitems = new List<ImportItem>();
        }

        /// <summary>
        /// Hands out the shared list itself, not a snapshot, and takes no lock, unlike the other
        /// members.
        /// </summary>
        public List<ImportItem> ImportItems
        {
            get
            {
                return _importitems;
            }
        }

        /// <summary>
        /// Includes every item, so items added by ItemImportDuplicate or by a first
        /// ItemImportFailed, which never get a guid set, contribute whatever their Guid holds.
        /// </summary>
        public List<string> AllGuids
        {
            get
            {
                List<string> guids = new List<string>();
                lock (_importitems)
                {
                    foreach (ImportItem item in _importitems)
                    {
                        guids.Add(item.Guid);
                    }
                }
                return guids;
            }
        }

        /// <summary>
        /// Closes off an import: both unfinished states become Failed, so RollbackedFiles is empty
        /// afterwards and ImportingFailed reports true if any item was changed.
        /// </summary>
        public void MarkPendingAsFailed()
        {
            lock (_importitems)
            {
                foreach (ImportItem item in _importitems)
                {
                    if (item.ItemStatus == ENPImportItemStatus.Rollbacked || item.ItemStatus == ENPImportItemStatus.WaitingForCommit)
                    {
                        item.ItemStatus = ENPImportItemStatus.Failed;
                    }
                }
            }
        }

        public List<string> ImportedGuids
        {
            get
            {
                List<string> guids = new List<string>();
                lock (_importitems)
                {
                    foreach (ImportItem item in _importitems)
                    {
                        if (item.ItemStatus == ENPImportItemStatus.Imported)
                        {
                            guids.Add(item.Guid);
                        }
                    }
                }
                return guids;
            }
        }

        #region Import summary info
        /// <summary>
        /// Ignores item status and picks items by mime type alone, so failed or rolled-back images
        /// and videos are included too.
        /// </summary>
        public List<string> ImportedImagesAndVideos
        {
            get
            {
                List<string> guids = new List<string>();

                List<string> mimeTypes = new List<string>();
                // The image and video mime types are fetched on each read, before the lock is
                // taken.
                mimeTypes.AddRange(NPCTHelper.Instance.GetMimeTypesBySchemaType("Image"));
                mimeTypes.AddRange(NPCTHelper.Instance.GetMimeTypesBySchemaType("Video"));

                lock (_importitems)
                {
                    foreach (ImportItem item in _importitems)
                    {
                        if (mimeTypes.Contains(item.MimeType))
                            guids.Add(item.Guid);
                    }
                }
                return guids;
            }
        }
        #endregion

        /// <summary>
        /// Builds the allowed mime types from the current content filter flags; with every flag off
        /// the list is empty and no guid is returned.
        /// </summary>
        public List<string> TimelineFilteredImportedItems
        {
            get
            {
                List<string> guids = new List<string>();

                List<string> mimeTypes = new List<string>();
                if (NPUIGlobals.ContentController.ItemTypeFilter.ShowImages)
                {
                    mimeTypes.AddRange(NPCTHelper.Instance.GetMimeTypesBySchemaType("Image"));
                }
                if (NPUIGlobals.ContentController.ItemTypeFilter.ShowVideos)
                {
                    mimeTypes.AddRange(NPCTHelper.Instance.GetMimeTypesBySchemaType("Video"));
                }
                if (NPUIGlobals.ContentController.ItemTypeFilter.ShowAudios)
                {
                    mimeTypes.AddRange(NPCTHelper.Instance.GetMimeTypesBySchemaType("Audio"));
                }
                if (NPUIGlobals.ContentController.ItemTypeFilter.ShowBlogPosts)
                {
                    mimeTypes.AddRange(NPCTHelper.Instance.GetMimeTypesBySchemaType("BlogEntry"));
                }
                if (NPUIGlobals.ContentController.ItemTypeFilter.ShowMMS)
                {
                    // ShowMMS and ShowSMS both add the Message types; adding them twice leaves the
                    // Contains test below unchanged.
                    mimeTypes.AddRange(NPCTHelper.Instance.GetMimeTypesBySchemaType("Message"));
                }
                if (NPUIGlobals.ContentController.ItemTypeFilter.ShowSMS)
                {
                    mimeTypes.AddRange(NPCTHelper.Instance.GetMimeTypesBySchemaType("Message"));
                }
                if (NPUIGlobals.ContentController.ItemTypeFilter.ShowTextNotes)
                {
                    mimeTypes.AddRange(NPCTHelper.Instance.GetMimeTypesBySchemaType("TextNote"));
                }

                lock (_importitems)
                {
                    foreach (ImportItem item in _importitems)
                    {
                        if (mimeTypes.Contains(item.MimeType))
                            guids.Add(item.Guid);
                    }
                }
                return guids;
            }
        }

        /// <summary>
        /// Counts items whose outcome is known or pending commit; any status outside these five is
        /// not counted. For example, items Imported, Failed and WaitingForCommit give 3.
        /// </summary>
        public int ProcessedItems()
        {
            int processedItems = 0;

            lock (_importitems)
            {
                foreach (ImportItem item in _importitems)
                {
                    if (item.ItemStatus == ENPImportItemStatus.WaitingForCommit
                        || item.ItemStatus == ENPImportItemStatus.Failed
                        || item.ItemStatus == ENPImportItemStatus.Imported
                        || item.ItemStatus == ENPImportItemStatus.Duplicate
                        || item.ItemStatus == ENPImportItemStatus.Rollbacked
                       )
                    {
                        processedItems++;
                    }
                }
            }
            return processedItems;
        }


        /// <summary>
        /// Returns original URLs rather than guids, since these files were rolled back.
        /// </summary>
        public List<string> RollbackedFiles
        {
            get
            {
                List<string> files = new List<string>();
                lock (_importitems)
                {
                    foreach (ImportItem item in _importitems)
                    {
                        if (item.ItemStatus == ENPImportItemStatus.Rollbacked)
                        {
                            files.Add(item.OriginalUrl);
                        }
                    }
                }
                return files;
            }
        }

        /// <summary>
        /// Finds the first item with the same original URL and reuses it, so a file retried after
        /// failing keeps one entry; only when none matches is a new item appended.
        /// </summary>
        public void ItemWaitingForCommit(string strOriginalUrl, string strGuid, string strMime, int transactionId)
        {
            lock (_importitems)
            {
                foreach (ImportItem item in _importitems)
                {
                    // An existing item keeps its old MimeType, since only the guid, transaction id
                    // and status are overwritten here.
                    if (item.OriginalUrl == strOriginalUrl)
                    {
                        item.Guid = strGuid;
                        item.TransactionId = transactionId;
                        item.ItemStatus = ENPImportItemStatus.WaitingForCommit;
                        return;
                    }
                }
                ImportItem item2 = new ImportItem();
                item2.ItemStatus = ENPImportItemStatus.WaitingForCommit;
                item2.OriginalUrl = strOriginalUrl;
                item2.Guid = strGuid;
                item2.TransactionId = transactionId;
                item2.MimeType = strMime;
                _importitems.Add(item2);
            }
        }


        /// <summary>
        /// Only items still WaitingForCommit in this transaction become Rollbacked; items of the
        /// same id already Imported or Failed keep their status.
        /// </summary>
        public void TransactionFailed(int transactionId)
        {
            NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Info, "TransactionFailed");

            lock (_importitems)
            {
                foreach (ImportItem item in _importitems)
                {
                    if (item.TransactionId == transactionId
                        && item.ItemStatus == ENPImportItemStatus.WaitingForCommit)
                    {
                        NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Info, "Item rollbacked: " + item.OriginalUrl);
                        item.ItemStatus = ENPImportItemStatus.Rollbacked;
                    }
                }
            }
        }

        /// <summary>
        /// Commits a transaction: its WaitingForCommit items become Imported, and items in any
        /// other state are left alone. An id that matches nothing just logs the entry line.
        /// </summary>
        public void TransactionOk(int transactionId)
        {
            NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Info, "TransactionOk");
            lock (_importitems)
            {
                foreach (ImportItem item in _importitems)
                {
                    if (item.TransactionId == transactionId
                        && item.TransactionId == transactionId
                        && item.ItemStatus == ENPImportItemStatus.WaitingForCommit)
                    {
                        NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Info, "Item committed: " + item.OriginalUrl);

                        item.ItemStatus = ENPImportItemStatus.Imported;
                    }
                }
            }
        }

        /// <summary>
        /// Always appends a new Duplicate item without looking up the URL, so reporting the same
        /// URL twice yields two entries. The item is built outside the lock and only the append is
        /// locked.
        /// </summary>
        public void ItemImportDuplicate(string strOriginalUrl)
        {
            ImportItem item = new ImportItem();
            item.ItemStatus = ENPImportItemStatus.Duplicate;
            item.OriginalUrl = strOriginalUrl;
            lock (_importitems)
            {
                _importitems.Add(item);
            }
        }

        /// <summary>
        /// Like ItemWaitingForCommit, it updates the first item with this URL or appends a new
        /// Failed item, which carries no guid, transaction id or mime type.
        /// </summary>
        public void ItemImportFailed(string strOriginalUrl)
        {
            lock (_importitems)
            {
                foreach (ImportItem item in _importitems)
                {
                    if (item.OriginalUrl == strOriginalUrl)
                    {
                        item.ItemStatus = ENPImportItemStatus.Failed;
                        return;
                    }
                }
                ImportItem item2 = new ImportItem();
                item2.ItemStatus = ENPImportItemStatus.Failed;
                item2.OriginalUrl = strOriginalUrl;
                _importitems.Add(item2);
            }
        }

        /// <summary>
        /// Duplicates count as failures here, so an import in which every file was a duplicate
        /// still reports failure; returns on the first match.
        /// </summary>
        public bool ImportingFailed()
        {
            lock (_importitems)
            {
                foreach (ImportItem item in _importitems)
                {
                    if (item.ItemStatus == ENPImportItemStatus.Failed ||
                        item.ItemStatus == ENPImportItemStatus.Duplicate)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as one item is Imported, so with items Imported and Failed both this and
        /// ImportingFailed return true.
        /// </summary>
        public bool ImportingPartialSuccess()
        {
            lock (_importitems)
            {
                foreach (ImportItem item in _importitems)
                {
                    if (item.ItemStatus == ENPImportItemStatus.Imported)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a new list holding the same item objects as the shared list, so changes made to
        /// those items through either list show up in both.
        /// </summary>
        public List<ImportItem> GetSuccessfullyImportedItems()
        {
            List<ImportItem> returnList = new List<ImportItem>();
            lock (_importitems)
            {
                foreach (ImportItem item in _importitems)
                {
                    if (ENPImportItemStatus.Imported == item.ItemStatus)
                        returnList.Add(item);
                }
            }
            return returnList;
        }
    }
}
