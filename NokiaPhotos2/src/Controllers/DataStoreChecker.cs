/*
 * Looks in the data store, on a low-priority background worker, for items that other programs
 * added, changed or removed since the app last closed, and passes them to the content controller.
 * It then runs three repair passes. The first rebuilds message sender and recipient titles from
 * linked contacts. The second wraps bare link GUIDs in braces. The third creates a
 * location-context item for each GPS-tagged item that lacks one. Starting a check cancels any
 * running one, waits on a manual-reset handle that the completion handler sets, and then starts
 * the worker with a delay in milliseconds; a second handle lets a cancel cut that delay short.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPSearchLib;

#endregion

namespace Nokia.NokiaPhotos.Controllers
{
   
    
      public class DataStoreChecker
      {
        #region Constructor

        /// <summary>
        /// Both handles are manual-reset. _eventThread starts signalled, meaning no check is
        /// running, so the first StartImpl passes its wait at once. _eventWait starts unsignalled,
        /// so the worker's delay wait blocks until it times out or is cancelled.
        /// </summary>
        public DataStoreChecker()
        {
            _backgroundWorker = new System.ComponentModel.BackgroundWorker();
            // DoWork runs on a worker thread, so the whole scan and the repair passes run off the
            // caller's thread.
            _backgroundWorker.DoWork += HandleItemsTouchedByOtherPrograms;
            _backgroundWorker.WorkerSupportsCancellation = true;
            // The completion handler re-signals _eventThread, which is what lets the next
            // StartImpl get past its wait.
            _backgroundWorker.RunWorkerCompleted += Completed;
            _eventThread = new EventWaitHandle(initialState: true, mode: EventResetMode.ManualReset);
            _eventWait = new EventWaitHandle(initialState: false, mode: EventResetMode.ManualReset);
        }

        #endregion

        #region Public Methods

        public void Start()
        {
            // A zero delay makes the worker's wait on _eventWait time out at once, so the scan
            // starts straight away.
            StartImpl(0);
        }

        public void StartWithDelay()
        {
            // The worker waits 30000 ms (30 seconds) before scanning, unless a cancel sets
            // _eventWait first.
            StartImpl(30000);
        }

        public void CancelPendingChecks()
        {
            try
            {
                // CancelAsync only raises CancellationPending, and the worker checks it once,
                // right after its delay wait. Setting _eventWait ends that wait early so a
                // cancelled check returns without scanning. A scan that is already under way runs
                // to the end.
                _backgroundWorker.CancelAsync();
                _eventWait.Set();
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers of Start or StartWithDelay never
                // see an exception from here.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        #endregion

        #region Private Methods

        private void StartImpl(Int32 iDelay)
        {
            try
            {
                // Cancelling first wakes a check that is still in its delay, so the wait below
                // does not last the full 30 seconds.
                CancelPendingChecks();

                // Blocks until the previous run's Completed handler sets the handle; if no run is
                // in progress it is already set. If the previous run is mid-scan, this waits for
                // the whole scan to end.
                _eventThread.WaitOne();
                // Resetting _eventThread marks a run as in progress before it starts. Resetting
                // _eventWait clears the cancel signal just sent, so it does not cut short the new
                // run's delay.
                _eventThread.Reset();
                _eventWait.Reset();

                // The delay is boxed into the worker argument and read back in DoWork as
                // e.Argument.
                _backgroundWorker.RunWorkerAsync(iDelay);
            }               
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        private void Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Runs whether the worker scanned or returned early on cancel; the scan catches
                // its own exceptions, so this signal is always reached when a run ends.
                _eventThread.Set();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        private void HandleItemsTouchedByOtherPrograms(object sender, DoWorkEventArgs e)
        {
            // StartImpl always passes an Int32, so the unboxing cast matches.
            HandleDatastoreUpdates((Int32) e.Argument);
        }

        /// <summary>
        /// Copies a list of items that do not have keywords into the listNewItems
        /// </summary>
        /// <param name="listAllItems"></param>
        /// <param name="listNewItems"></param>
        private static void GetItemsWithMissingKeywords(ItemInfoList listAllItems, ItemInfoList listNewItems)
        {
            // The keyword manager is initialised against both the main and keyword stores to get
            // the GUIDs of items that already have keywords.
            NPKeywordManager kwMgr = new NPKeywordManager();
            kwMgr.Init(MDataStoreUtils.DataStore, MDataStoreUtils.KeywordDataStore, NPUIGlobals.ConnectionInfo);
            // A null GUID list is treated as empty, so every supported visual item then counts as
            // missing keywords.
            List<String> imageGuidsWithKeywords = kwMgr.ItemGUIDs ?? new List<String>();

            // List.Contains is a linear search, so this loop costs roughly items × keyworded
            // GUIDs.
            foreach (var itemInfo in listAllItems.Values)
            {
                // check if the right item, only work with items that contain keyword data
                if (NPCTHelper.Instance.IsSupportedVisualType(itemInfo.ItemType) && !imageGuidsWithKeywords.Contains(itemInfo.GUID))
                {
                    listNewItems.Add(itemInfo);
                }
            }
        }


        private void HandleDatastoreUpdates(Int32 iDelay)
        {
            try
            {
                // The lowered priority stays on this thread for both the delay and the scan.
                Thread.CurrentThread.Priority = ThreadPriority.Lowest;

                // Forces the thread to wait until
                // the delay has expired or the process
                // is cancelled.

                _eventWait.WaitOne(iDelay, false);

                // The only cancellation check: a cancel that arrives after this point does not
                // stop the scan or the repair passes.
                if (_backgroundWorker.CancellationPending)
                {
                    return;
                }

                // The timer is disposed at the end of the using block, so it measures the scan and
                // the three repair passes.
                NPPerformanceTimer perfTimer = new NPPerformanceTimer("DataStoreChecker.HandleDatastoreUpdates()");

                using (perfTimer)
                {
                    // Empty filter and sort strings fetch every item in the main store with the
                    // ItemInfo fields; this list is the reference for all lookups below.
                    ItemInfoList itemList = new ItemInfoList(MDataStoreUtils.DataStore.Get(ItemInfo.DatastoreFields, "", ""));

                    ItemInfoList newItems = new ItemInfoList();
                    // Supported visual items without keywords are treated as new even if their
                    // dates are older than the last close.
                    GetItemsWithMissingKeywords(itemList, newItems);

                    // The full comparison runs only if such items exist or the database file was
                    // written after the app last closed. Otherwise only the three repair passes
                    // run.
                    if (newItems.Count > 0 || UpdateRequired)
                    {
                        // If the current user has been offline so that the laucher has been doing
                        // the hadling of items there still are some items that the user hasn't seen.
                        // This items dont't have last modified not insert date but the last launch time
                        // can be used to detect if these files exist

                        Double dLastTime = NPUIGlobals.WindowSettings.LastClosingTime.ToOADate();

                        // dLastTime is the last closing time as an OLE Automation date, a double
                        // counting days since the base date. For example, 1.5 means noon on the
                        // day after the base. Item dates are converted the same way so the
                        // comparisons below are plain numeric ones.
                        ItemInfoList changedItems = new ItemInfoList();

                        foreach (var item in itemList.Values)
                        {
                            // Items already counted as new are skipped. An import date at or after
                            // the last close makes an item new; otherwise a modified date at or
                            // after it makes the item changed. If both dates qualify, the import
                            // date wins and the item goes only into newItems.
                            if (!newItems.ContainsKey(item.GUID) && NPCTHelper.Instance.IsSupportedVisualType(item.ItemType))
                            {
                                if (item.ImportDate.ToOADate() >= dLastTime)
                                {
                                    newItems.Add(item);
                                }
                                else if (item.LastModifiedDate.ToOADate() >= dLastTime)
                                {
                                    changedItems.Add(item);
                                }
                            }
                        }
                        
                        // Get all the links that have changed
                        LinkInfoList linkList = new LinkInfoList(MDataStoreUtils.DataStore.Get(LinkInfo.DatastoreFields, String.Format(CultureInfo.InvariantCulture, "Link.LastModifiedDate >= {0}", dLastTime), ""));

                        // The link query filter is formatted with the invariant culture, so
                        // dLastTime always uses '.' as the decimal point whatever the user's
                        // locale. Every link modified since the last close can mark both of its
                        // end items as changed.
                        foreach (var link in linkList.Values)
                        {
                            // Check the source and destinaiton items
                            String[] linkGuids = new String[] { link.ToGUID, link.FromGUID };

                            // Each end of a link is checked separately. An end already new or
                            // changed is not added twice. An end missing from itemList, or not a
                            // supported visual type, is ignored.
                            foreach (var guid in linkGuids)
                            {
                                // If the item  exists and has not been added or changed, add to the changed list
                                if (itemList.ContainsKey(guid) && !newItems.ContainsKey(guid) && !changedItems.ContainsKey(guid) && NPCTHelper.Instance.IsSupportedVisualType(itemList[guid].ItemType))
                                {
                                    changedItems.Add(itemList[guid]);
                                }
                            }
                        }
                        // Dropping the reference lets the link list be collected while the later
                        // queries run.
                        linkList = null;

                        // The controller takes IMItem lists, so each ItemInfo is unwrapped to its
                        // underlying item.
                        List<IMItem> listNewItems = new List<IMItem>();

                        foreach (var item in newItems.Values)
                        {
                            listNewItems.Add(item.Item);
                        }

                        newItems = null;

                        List<IMItem> listChangedItems = new List<IMItem>();

                        foreach (var item in changedItems.Values)
                        {
                            listChangedItems.Add(item.Item);
                        }

                        changedItems = null;

                        // Reads every link in the keyword store, whatever its date, to find
                        // keyword links that point at items no longer in the main store.
                        LinkInfoList linkInfoList = new LinkInfoList(MDataStoreUtils.KeywordDataStore.Get(LinkInfo.DatastoreFields, "", ""));

                        List<String> guids = new List<String>();
                        List<IMItem> listDeletedItems = new List<IMItem>();

                        foreach (LinkInfo linkInfo in linkInfoList.Values)
                        {                            
                            // A keyword link's ToGUID is taken as an item GUID; if that item is
                            // absent from itemList, it is reported as deleted.
                            String sKeywordGuid = linkInfo.ToGUID;

                            // The guids list removes duplicates, so an item that was linked to
                            // several keywords is reported as deleted only once.
                            if (!itemList.ContainsKey(sKeywordGuid) && (!guids.Contains(sKeywordGuid)))
                            {
                                guids.Add(sKeywordGuid);

                                // A placeholder item carries only the GUID, which is all that is
                                // given to the deleted-items call.
                                MItem mItem = new MItemClass();
                                mItem.GUID = sKeywordGuid;
                                listDeletedItems.Add(mItem);
                            }
                        }

                        // release memory.
                        linkInfoList = null;
                        guids = null;
                        itemList = null;

                        // The controller is told about additions, then updates, then deletions, in
                        // that order; any of the three lists may be empty.
                        NPUIGlobals.ContentController.DSItemsAdded(listNewItems);
                        listNewItems = null;

                        NPUIGlobals.ContentController.DSItemsUpdated(listChangedItems);
                        listChangedItems = null;

                        NPUIGlobals.ContentController.DSItemsDeleted(listDeletedItems);
                        listDeletedItems = null;
                    }

                    // The three repair passes run after every scan that was not cancelled, whether
                    // or not updates were found; each one catches and logs its own exceptions.
                    UpdateMessageTitles();
                    UpdateInvalidLinks();
                    UpdateLocationContexts();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the scan is logged as a warning and swallowed, so the worker
                // completes normally and Completed still fires.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(ex);
            }
        }

        /// <summary>
        /// Find links in the datastore whose GUID is not enclosed in '{' and '}'.
        /// Such links are removed from the datastore and added again
        /// with the correctly enclosed GUID.
        /// </summary>
        private static void UpdateInvalidLinks()
        {
            try
            {
                // The filter selects links whose GUID does not match the LIKE pattern "{%}",
                // meaning it does not both start with '{' and end with '}'. For example, "abc" is
                // selected and becomes "{abc}".
                MEnum items = MDataStoreUtils.DataStore.Get("Link", MDataStoreUtils.MakeField("Link", "GUID") + " NOT LIKE \"{%}\"", "");

                if (items != null && items.Count > 0)
                {
                    // All fixes share one transaction, so a failure on any item undoes every
                    // delete and re-add made before it.
                    MDataStoreUtils.DataStore.Transaction.BeginTransaction();

                    try
                    {
                        // for each invalid item found, we need to delete
                        // the current value, then re-add it with the correct value
                        foreach (MItem item in items)
                        {
                            // The record is deleted under its old GUID before the GUID is changed,
                            // then added again under the new one.
                            MDataStoreUtils.DataStore.Delete(item);

                            item.GUID = "{" + item.GUID + "}";

                            MDataStoreUtils.DataStore.Add(item);
                        }

                        MDataStoreUtils.DataStore.Transaction.CommitTransaction();
                    }
                    catch (Exception iEx)
                    {
                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly(iEx);
                        // The transaction is rolled back after logging, and the exception is not
                        // rethrown.
                        MDataStoreUtils.DataStore.Transaction.AbortTransaction();
                    }                                        
                }
            }                
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        /// <summary>
        /// No filter is applied, so every contact context's title and number are fetched.
        /// Exceptions here are not caught locally and reach UpdateMessageTitles' catch.
        /// </summary>
        private static MEnum QueryContacts()
        {
            String queryContacts = MDataStoreUtils.MakeField("ContactContext", "Title") + "," +
                                   MDataStoreUtils.MakeField("ContactContext", "Number");

            return MDataStoreUtils.DataStore.Get(queryContacts, "", "");
        }

        private static MEnum QueryMessages()
        {
            try
            {
                String queryMessages = MDataStoreUtils.MakeField("Message", "Received") + "," +
                                       MDataStoreUtils.MakeField("Message", "ToWhom") + "," +
                                       MDataStoreUtils.MakeField("Message", "Sender") + "," +
                                       MDataStoreUtils.MakeField("Item", "ItemType") + "," +
                                       MDataStoreUtils.MakeField("Item", "Title");

                // Select only valid SMS where Title has not '<' and '>'
                // MMS types are always valid.
                String sMessages = String.Format("({0}=\"application/vnd.nokia.mde.sms\" AND {1} NOT LIKE \"%<%>\") OR ({0}=\"application/vnd.nokia.mde.mms\")", 
                    MDataStoreUtils.MakeField("Item", "ItemType"),
                    MDataStoreUtils.MakeField("Item", "Title"));

                // LIKE "%<%>" matches titles that contain '<' and end with '>'. GetMessageTitle
                // produces that shape whenever a contact has a number, so SMS titled that way are
                // skipped. SMS titled with a name only are fetched again on every pass, and MMS
                // are always fetched.
                return MDataStoreUtils.DataStore.Get(queryMessages, sMessages, "");
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(ex);
                // A null result makes UpdateMessageTitles skip all further work.
                return null;
            }
        }

        private static MEnum QueryLinks(MEnum enumContacts, MEnum enumMessages)
        {
            String queryLinks = MDataStoreUtils.MakeField("Link", "FromGUID") + "," +
                                MDataStoreUtils.MakeField("Link", "ToGUID");

            // The filter ANDs two conditions that MakeInQuery builds: one on FromGUID from the
            // message enumeration and one on ToGUID from the contact enumeration.
            String sLinks = String.Format("({0}) AND ({1})", MDataStoreUtils.MakeInQuery("Link", "FromGUID", enumMessages),
                                                             MDataStoreUtils.MakeInQuery("Link", "ToGUID", enumContacts));

            return MDataStoreUtils.DataStore.Get(queryLinks, sLinks, "");
        }

        /// <summary>
        /// Fills the two dictionaries keyed by contact GUID and stores only non-empty values, so a
        /// contact with a blank title has no name entry. Dictionary.Add throws on a repeated GUID,
        /// and that exception reaches UpdateMessageTitles' catch.
        /// </summary>
        private static void ProcessContacts(MEnum enumContacts, Dictionary<String, String> dictNames, Dictionary<String, String> dictNumbers)
        {
            String sReadValue = null;

            foreach (MItem item in enumContacts)
            {
                if (item.Properties.KeyExists("Title", "http://sw.nokia.com/MdE"))
                {
                    sReadValue = Convert.ToString(item.Properties["Title", "http://sw.nokia.com/MdE"]);

                    if ((sReadValue != null) && (sReadValue.Length > 0))
                    {
                        dictNames.Add(item.GUID, sReadValue);
                    }
                }

                if (item.Properties.KeyExists("Number", "http://sw.nokia.com/MdE"))
                {
                    sReadValue = Convert.ToString(item.Properties["Number", "http://sw.nokia.com/MdE"]);

                    if ((sReadValue != null) && (sReadValue.Length > 0))
                    {
                        dictNumbers.Add(item.GUID, sReadValue);
                    }
                }
            }
        }

        /// <summary>
        /// Groups the links by message. Each FromGUID maps to the list of its ToGUIDs, in the order
        /// the links are enumerated, and a repeated pair adds a repeated entry.
        /// </summary>
        private static void ProcessLinks(MEnum enumLinks, Dictionary<String, List<String>> dictLinks)
        {
            String sFromGUID = null;
            String sToGUID = null;

            foreach (MItem item in enumLinks)
            {
                sFromGUID = Convert.ToString(item.Properties["FromGUID", "http://sw.nokia.com/MdE"]);
                sToGUID = Convert.ToString(item.Properties["ToGUID", "http://sw.nokia.com/MdE"]);

                if (dictLinks.ContainsKey(sFromGUID) == false)
                {
                    dictLinks[sFromGUID] = new List<String>();
                }

                dictLinks[sFromGUID].Add(sToGUID);
            }
        }

        /// <summary>
        /// Builds the display form of one contact. With name "Ann" and number "555" it gives "Ann
        /// &lt;555&gt;"; with only the name, "Ann"; with only the number, "&lt;555&gt;"; with
        /// neither, null.
        /// </summary>
        private static String GetMessageTitle(String strContactGuid, Dictionary<String, String> dictNames, Dictionary<String, String> dictNumbers)
        {
            String strDataToWrite = null;

            if (dictNames.ContainsKey(strContactGuid) && dictNumbers.ContainsKey(strContactGuid))
            {
                strDataToWrite = String.Format("{0} <{1}>", dictNames[strContactGuid], dictNumbers[strContactGuid]);
            }
            else if (dictNames.ContainsKey(strContactGuid))
            {
                strDataToWrite = String.Format("{0}", dictNames[strContactGuid]);
            }
            else if (dictNumbers.ContainsKey(strContactGuid))
            {
                strDataToWrite = String.Format("<{0}>", dictNumbers[strContactGuid]);
            }

            return strDataToWrite;
        }

        /// <summary>
        /// Rewrites the sender or recipient field and the title of each message so that both hold
        /// the linked contacts' display text. It needs contacts, messages and matching links; if
        /// any of these queries is empty, nothing is changed. All edited messages are written back
        /// in a single Update call.
        /// </summary>
        public static void UpdateMessageTitles()
        {
            try
            {
                MEnum enumContacts = QueryContacts();

                if (enumContacts != null && enumContacts.Count > 0)
                {
                    MEnum enumMessages = QueryMessages();

                    if (enumMessages != null && enumMessages.Count > 0)
                    {
                        MEnum enumLinks = QueryLinks(enumContacts, enumMessages);

                        if (enumLinks != null && enumLinks.Count > 0)
                        {
                            // Process contacts into dictionaries
                            Dictionary<String, String> dictContactNames = new Dictionary<String, String>(enumContacts.Count);

                            // Both dictionaries are sized to the contact count, since each contact
                            // adds at most one entry to each.
                            Dictionary<String, String> dictContactNumbers = new Dictionary<String, String>(enumContacts.Count);

                            ProcessContacts(enumContacts, dictContactNames, dictContactNumbers);

                            enumContacts = null;

                            // Process links into dictionary
                            Dictionary<String, List<String>> dictLinkedContacts = new Dictionary<String, List<String>>(enumMessages.Count);

                            // Sized to the message count, since each message GUID is at most one
                            // key.
                            ProcessLinks(enumLinks, dictLinkedContacts);

                            enumLinks = null;

                            // Build list of entries that need updating
                            MEnum enumMessagesToUpdate = new MEnumClass();

                            String strItemType = null;

                            Boolean bReceived = false;

                            String sTitle = null;

                            String sCurrentTitle = null;

                            String sReadProperty = null;

                            List<String> linkedContacts;

                            // sTitle is reset for each message so that the MMS concatenation
                            // starts from null.
                            foreach (MItem item in enumMessages)
                            {
                                sTitle = null;

                                if (dictLinkedContacts.ContainsKey(item.GUID))
                                {
                                    linkedContacts = dictLinkedContacts[item.GUID];

                                    // Get item type
                                    // two types of messages are currently processed - MMS and SMS
                                    strItemType = Convert.ToString(item.Properties["ItemType", "http://sw.nokia.com/MdE"]);

                                    // We need to determine whether MMS is incoming or outgoing
                                    // to decide if we need to read the name, reading 
                                    // "Received" field
                                    bReceived = Convert.ToBoolean(item.Properties["Received", "http://sw.nokia.com/MdE"]);

                                    // QueryMessages returns only these two item types. Any other
                                    // type would leave sTitle null.
                                    switch (strItemType)
                                    {
                                        case "application/vnd.nokia.mde.sms":
                                            // An SMS takes only its first linked contact, even if
                                            // it has more than one link.
                                            sTitle = GetMessageTitle(linkedContacts[0], dictContactNames, dictContactNumbers);
                                            break;

                                        case "application/vnd.nokia.mde.mms":
                                            // Appending null to a string adds nothing, so a
                                            // contact with neither name nor number adds only ", ".
                                            // For example, contacts "Ann <555>" and "<777>" give
                                            // "Ann <555>, <777>, " before trimming.
                                            foreach (String guid in linkedContacts)
                                            {
                                                sTitle += GetMessageTitle(guid, dictContactNames, dictContactNumbers);
                                                sTitle += ", ";
                                            }

                                            if (sTitle != null)
                                            {                                                
                                                // Cuts the final two characters, giving "Ann <555>,
                                                // <777>" in the example above.
                                                sTitle = sTitle.Substring(0, sTitle.Length - 2); // remove the last ", "
                                            }

                                            break;
                                    }

                                    // Changed is cleared so that only the edits below decide
                                    // whether the message is written back.
                                    item.Changed = false;

                                    // A received message shows its sender and a sent one its
                                    // recipient, so the title goes into Sender or ToWhom to match.
                                    if (bReceived)
                                    {
                                        sReadProperty = "Sender";
                                    }
                                    else
                                    {
                                        sReadProperty = "ToWhom";
                                    }

                                    if (item.Properties.KeyExists(sReadProperty, "http://sw.nokia.com/MdE"))
                                    {
                                        sCurrentTitle = Convert.ToString(item.Properties[sReadProperty, "http://sw.nokia.com/MdE"]);
                                    }
                                    else
                                    {
                                        sCurrentTitle = null;
                                    }

                                    // Update To/From field
                                    if (sTitle != sCurrentTitle)
                                    {
                                        // String != compares by value. A missing property counts
                                        // as null, so a null title against a missing property
                                        // makes no change.
                                        item.Properties[sReadProperty, "http://sw.nokia.com/MdE"] = sTitle;
                                        item.Changed = true;
                                    }

                                    // Update title field
                                    sCurrentTitle = Convert.ToString(item.Properties["Title", "http://sw.nokia.com/MdE"]);

                                    // The Title property is given the same text, so both fields
                                    // end up matching the contact display.
                                    if (sTitle != sCurrentTitle)
                                    {
                                        item.Properties["Title", "http://sw.nokia.com/MdE"] = sTitle;
                                        item.Changed = true;
                                    }

                                    // We need to write back messages that have changed
                                    if (item.Changed)
                                    {
                                        // Edited items are collected under their GUID so that they
                                        // can all be written back in one call.
                                        enumMessagesToUpdate.Add(item, item.GUID);
                                    }
                                }
                                else
                                {
                                    //No Contacts associated with item
                                    NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Warning, String.Format("UpdateMessageTitles() item {0} has no contacts associated with it", item.GUID));
                                }
                            }

                            enumMessages = null;

                            // Write back the sms files which have changed
                            if (enumMessagesToUpdate != null && enumMessagesToUpdate.Count > 0)
                            {
                                Console.WriteLine(String.Format("UpdateMessageTitles() - Calling DataStore.Update(...) enumUpdatedMessages = {0} items", enumMessagesToUpdate.Count));

                                using (NPPerformanceTimer perfTimer = new NPPerformanceTimer("UpdateMessageTitles() - Calling DataStore.Update(...)"))
                                { 
                                    // Written back only when at least one message changed, and
                                    // timed by the performance timer.
                                    MDataStoreUtils.DataStore.Update(enumMessagesToUpdate);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(ex);
            }
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// Falls back to the default path when the configured one is null or empty.
        /// </summary>
        private String DatastorePath
        {
            get
            {
                String sPath = MDataStoreUtils.DataStoreInfo.MDataStorePath;

                if (sPath == null || sPath.Length == 0)
                {
                    sPath = MDataStoreUtils.DefaultDatastorePath;
                }

                return sPath;
            }
        }

        private DateTime DatastoreLastWriteTime
        {
            get
            {
                // Read once per DataStoreChecker instance and reused by every later check. Writes
                // to the file after the first read are not seen by this instance.
                if (!m_DatastoreLastWriteTime.HasValue)
                {
                    // FileInfo does not throw for a missing file; it reports its earliest possible
                    // time as the last write time instead.
                    FileInfo dbFile = new FileInfo(Path.Combine(DatastorePath, "DataBase\\MDataStore.db3"));
                    m_DatastoreLastWriteTime = dbFile.LastWriteTime;
                }

                return m_DatastoreLastWriteTime.Value;
            }
        }

        private Boolean UpdateRequired
        {
            get
            {
                // True when the database file was written after the app's last close, which forces
                // the full comparison even when no items lack keywords.
                return (DatastoreLastWriteTime > NPUIGlobals.WindowSettings.LastClosingTime);
            }
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Collects the GUIDs in enumeration order, with the capacity set to the item count.
        /// </summary>
        private static List<string> GetGUIDs(IMEnum items)
        {
            List<string> guids = new List<string>(items.Count);

            foreach (IMItem item in items)
            {
                guids.Add(item.GUID);
            }

            return guids;
        }

        /// <summary>
        /// Fetches every link in the store and keeps the first link whose FromGUID belongs to
        /// fromItems and whose ToGUID belongs to toItems. The result maps each GPS item to one
        /// location context; both lookups use linear List.Contains.
        /// </summary>
        private static Dictionary<String, String> GetLinks(IMEnum fromItems, IMEnum toItems)
        {
            Dictionary<String, String> links = new Dictionary<string, string>();
            string fromGUID = MDataStoreUtils.MakeField("Link", "FromGUID");
            string toGUID = MDataStoreUtils.MakeField("Link", "ToGUID");
            string queryLinks = fromGUID + "," + toGUID;
            string dsFilter = "";
            IMEnum linkItems = MDataStoreUtils.DataStore.Get(queryLinks, dsFilter, "");

            if (linkItems != null)
            {
                List<string> fromGuids = GetGUIDs(fromItems);
                List<string> toGuids = GetGUIDs(toItems);
                string linkFromValue = null;
                string linkToValue = null;

                // Compare queried links GUIDs against fromItems and toItems GUIDs, and
                // copy the matching links to the dictionary.
                foreach (IMItem linkItem in linkItems)
                {
                    linkFromValue = Convert.ToString(linkItem.Properties["FromGUID", "http://sw.nokia.com/MdE"]);

                    if (linkFromValue != null && fromGuids.Contains(linkFromValue))
                    {
                        linkToValue = Convert.ToString(linkItem.Properties["ToGUID", "http://sw.nokia.com/MdE"]);

                        if ((null != linkToValue) &&
                            toGuids.Contains(linkToValue) &&
                            !links.ContainsKey(linkFromValue))
                        {
                            links.Add(linkFromValue, linkToValue);
                        }
                    }
                }
            }

            return links;
        }

        /// <summary>
        /// For each item that has GPS coordinates but no link to a location context, creates a
        /// location-context item with the same coordinates and links the two together. All new
        /// items and links are written in one transaction.
        /// </summary>
        private static void UpdateLocationContexts()
        {
            try
            {
                // Get all items with GPS Info.
                string gpsFlds =
                    MDataStoreUtils.MakeField("GeoCoordinates", "lat") + "," +
                    MDataStoreUtils.MakeField("GeoCoordinates", "long") + "," +
                    MDataStoreUtils.MakeField("GeoCoordinates", "alt");

                string dsFilter = ""; // Get all the items
                // An empty filter fetches every item that has the latitude, longitude and altitude
                // fields.
                IMEnum gpsItems = MDataStoreUtils.DataStore.Get(gpsFlds, dsFilter, "");

                if (gpsItems != null && gpsItems.Count > 0)
                {
                    // Get all items with LocationContext.
                    String flLatitude = MDataStoreUtils.MakeField("LocationContext", "Latitude");
                    String flLongitude = MDataStoreUtils.MakeField("LocationContext", "Longitude");
                    gpsFlds = flLatitude + "," + flLongitude + "," + MDataStoreUtils.MakeField("LocationContext", "Altitude");

                    dsFilter = string.Format("(({0} >= -90.0) OR ({0} <= 90.0)) AND (({1} >= -180.0) OR ({1} <= 180.0))",
                      flLatitude,
                      flLongitude);

                    IMEnum locationContextItems = MDataStoreUtils.DataStore.Get(gpsFlds, dsFilter, "");

                    // GPS items that appear as keys here already have a location context and are
                    // skipped below.
                    Dictionary<String, String> oLinks = GetLinks(gpsItems, locationContextItems);

                    // release memory.
                    locationContextItems.Clear();
                    locationContextItems = null;

                    // create and add any new location context items
                    try
                    {
                        // The batch operation and the transaction cover every addition. On failure
                        // the transaction is aborted and the exception rethrown, and the batch is
                        // ended either way.
                        NPUIGlobals.DataLayer.StartBatchOperation();
                        MDataStoreUtils.DataStore.Transaction.BeginTransaction();

                        foreach (MItem gpsItem in gpsItems)
                        {
                            if (!oLinks.ContainsKey(gpsItem.GUID))
                            {
                                // Reads the coordinates from the GPS item under the geo
                                // namespace's short names.
                                NPGeoCoordinate coordinate = new NPGeoCoordinate(gpsItem);
                                // A fresh item gets the location-context schema, so the values
                                // written below use that schema's full property names.
                                NPLocationContext locContext = new NPLocationContext(new MItemClass());
                                locContext.Item.SchemaType = "LocationContext";
                                // The ItemType property must be set for the process transcode step.
                                locContext.Item.Properties.Add("application/vnd.nokia.mde.locationcontext", "ItemType", "http://sw.nokia.com/MdE");
                                // Each new context gets its own new GUID, which the link below
                                // refers to.
                                locContext.GUID = MDataStoreUtils.NewGUID();
                                // The setters ignore NaN, so a coordinate missing on the GPS item
                                // is left unset on the new context.
                                locContext.Altitude = coordinate.Altitude;
                                locContext.Latitude = coordinate.Latitude;
                                locContext.Longitude = coordinate.Longitude;

                                // Populate the new data in the Datastore
                                MDataStoreUtils.DataStore.Add(locContext.Item);

                                String linkDefaultForGPSJpegframes = "related";
                                // The link runs from the GPS item to the new context, with the
                                // "related" label and the geo data link type.
                                IMItem link = MDataStoreUtils.CreateLink(coordinate.GUID, locContext.GUID, linkDefaultForGPSJpegframes, MDSConstants.ENPDatastoreLinkTypes.GeoDataLink);

                                // Create the link between the new MPL and the media item.
                                MDataStoreUtils.DataStore.Add(link);
                            }
                        }

                        MDataStoreUtils.DataStore.Transaction.CommitTransaction();
                    }
                    catch
                    {
                        MDataStoreUtils.DataStore.Transaction.AbortTransaction();
                        
                        // Rethrowing passes the failure to the outer catch, which logs it after
                        // the finally block has ended the batch.
                        throw;                        
                    }
                    finally
                    {
                        NPUIGlobals.DataLayer.EndBatchOperation();   
                    }
                    
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }
        #endregion

        #region Locals

        /// <summary>
        /// The worker runs one check at a time; StartImpl cancels and waits before starting it
        /// again.
        /// </summary>
        private BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Set to interrupt the worker's delay wait; it stays set until the next StartImpl resets
        /// it.
        /// </summary>
        private EventWaitHandle _eventWait;
        /// <summary>
        /// Signalled while no check is running; it is reset when a run starts and set again by
        /// Completed.
        /// </summary>
        private EventWaitHandle _eventThread;
        /// <summary>
        /// Cache for DatastoreLastWriteTime; null until that property is first read.
        /// </summary>
        private Nullable<DateTime> m_DatastoreLastWriteTime = null;

        #endregion

        #region Helper Classes
        /// <summary>
        /// Wraps an item and exposes latitude, longitude and altitude read from and written to its
        /// properties. Subclasses fill in the namespace and the three property names, and each
        /// value is cached in a double where NaN means not yet read.
        /// </summary>
        private class NPGeoBase
        {
            #region Enumerations
            protected enum EProperties
            {
                Latitude,
                Longitude,
                Altitude,

                /// <summary>
                /// _COUNT is the number of coordinate slots and sizes m_Names.
                /// </summary>
                _COUNT
            }
            #endregion

            #region Data
            protected string m_strNamespace;
            protected IMItem m_Item;
            protected string[] m_Names = new string[(int)EProperties._COUNT];
            /// <summary>
            /// NaN marks each cached value as not yet loaded from the item.
            /// </summary>
            double m_fLatitude = double.NaN;
            double m_fLongitude = double.NaN;
            double m_fAltitude = double.NaN;
            #endregion

            #region Constructor
            protected NPGeoBase(IMItem item)
            {
                m_Item = item;
            }
            #endregion

            #region Properties
            public IMItem Item { get { return m_Item; } }

            public string GUID
            {
                get { return m_Item.GUID; }
                set { m_Item.GUID = value; }
            }

            public double Latitude
            {
                get
                {
                    int ixValue = (int)EProperties.Latitude;
                    // Loads the property only while the cache is NaN. If the property is absent,
                    // NaN is returned and the read is tried again on the next call.
                    if (double.IsNaN(m_fLatitude) && m_Item.Properties.KeyExists(m_Names[ixValue], m_strNamespace))
                    {
                        m_fLatitude = Convert.ToDouble(m_Item.Properties[m_Names[ixValue], m_strNamespace]);
                    }
                    return m_fLatitude;
                }
                set
                {
                    // NaN and unchanged values are ignored. Any other value updates both the cache
                    // and the item's property.
                    if (!double.IsNaN(value) && m_fLatitude != value)
                    {
                        int ixValue = (int)EProperties.Latitude;
                        m_fLatitude = value;
                        m_Item.Properties[m_Names[ixValue], m_strNamespace] = value;
                    }
                }
            }

            public double Longitude
            {
                get
                {
                    int ixValue = (int)EProperties.Longitude;
                    // Same lazy read as Latitude, using the longitude name slot.
                    if (double.IsNaN(m_fLongitude) && m_Item.Properties.KeyExists(m_Names[ixValue], m_strNamespace))
                    {
                        m_fLongitude = Convert.ToDouble(m_Item.Properties[m_Names[ixValue], m_strNamespace]);
                    }
                    return m_fLongitude;
                }
                set
                {
                    // Same guarded write as Latitude: NaN and unchanged values leave the item
                    // untouched.
                    if (!double.IsNaN(value) && m_fLongitude != value)
                    {
                        int ixValue = (int)EProperties.Longitude;
                        m_fLongitude = value;
                        m_Item.Properties[m_Names[ixValue], m_strNamespace] = value;
                    }
                }
            }

            public double Altitude
            {
                get
                {
                    int ixValue = (int)EProperties.Altitude;
                    // Same lazy read as Latitude, using the altitude name slot.
                    if (double.IsNaN(m_fAltitude) && m_Item.Properties.KeyExists(m_Names[ixValue], m_strNamespace))
                    {
                        m_fAltitude = Convert.ToDouble(m_Item.Properties[m_Names[ixValue], m_strNamespace]);
                    }
                    return m_fAltitude;
                }
                set
                {
                    // Same guarded write as Latitude, using the altitude slot.
                    if (!double.IsNaN(value) && m_fAltitude != value)
                    {
                        int ixValue = (int)EProperties.Altitude;
                        m_fAltitude = value;
                        m_Item.Properties[m_Names[ixValue], m_strNamespace] = value;
                    }
                }
            }
            #endregion

            #region Methods

            /// <summary>
            /// Produces the GUID on its own line, then one tab-indented "namespace/name = value"
            /// line for each property of the item.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine(m_Item.GUID);

                foreach (MProperty property in m_Item.Properties)
                {
                    sb.AppendFormat("\t{0}/{1} = {2}\n",
                                    property.Namespace, property.Name, property.Value);
                }

                return sb.ToString();
            }

            #endregion

        }

        /// <summary>
        /// Maps the three coordinates to the location-context schema's full property names in the
        /// item's own namespace.
        /// </summary>
        private class NPLocationContext : NPGeoBase
        {
            #region Constructor
            public NPLocationContext(IMItem item)
              : base(item)
            {
                m_strNamespace = "http://sw.nokia.com/MdE";
                m_Names[(int)EProperties.Latitude] = "Latitude";
                m_Names[(int)EProperties.Longitude] = "Longitude";
                m_Names[(int)EProperties.Altitude] = "Altitude";
            }
            #endregion
        }

        /// <summary>
        /// Maps the three coordinates to the short names lat, long and alt in a separate geo
        /// namespace, as used by GPS-tagged items.
        /// </summary>
        private class NPGeoCoordinate : NPGeoBase
        {
            #region Constructor
            public NPGeoCoordinate(IMItem item)
              : base(item)
            {
                m_strNamespace = "http://www.w3.org/2003/01/geo/wgs84_pos#";
                m_Names[(int)EProperties.Latitude] = "lat";
                m_Names[(int)EProperties.Longitude] = "long";
                m_Names[(int)EProperties.Altitude] = "alt";
            }
            #endregion
        }

        #endregion Helper Classes
    }
}
