/*
 * Drives a hosted timeline control: it asks a data layer for items in batches of 2000, keeps the
 * loaded items in a GUID-keyed dictionary behind a lock, and passes added, updated and deleted
 * sets to the control on the UI thread. OnEvent decodes events raised by the control (context
 * menus, drag and drop, label editing, item and range selection, paging at the edges, wheel zoom)
 * and turns them into selection changes, dialogs, imports or further data requests. The selection
 * is a GUID list that is pushed to the control, read back from it, and saved before each reload so
 * it can be restored. The last viewed date is stored in the current user's registry and becomes
 * the start point of the next full load. Init has to run on the UI thread, and DataLayer has to be
 * set, before any data request.
 */
using System;
using AxLBTimelineUILib;
using LBTimelineUILib;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LBContentTypeLib;
using LBContentTypeUILib;
using Microsoft.Win32;
using Nokia.NokiaPhotos.Utilities;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Menus;
using System.Windows;
using Nokia.NokiaPhotos.Controls;
using Nokia.PCFramework;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;
using Nokia.Photos;
using Nokia.NokiaPhotos.NPSyncLib;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// The control reference arrives only in Init. Members that use the control without a null
    /// check (GetItem, SetCurrentDate, CurrentDate, SetStackLevel, ChangeThumbWidth, TagsChanged)
    /// therefore require Init to have run first.
    /// </summary>
    public class NPTimelineController
    {
        // Native methods, needed to map the mouse position to the Win form coordinate in case of Multi-Monitor
        [StructLayout(LayoutKind.Sequential)]
        public struct PNT
        {
            public PNT(int x, int y)
            {
                X = x;
                Y = y;
            }

            /// <summary>
            /// Sequential layout of two 32-bit ints matches the Win32 POINT structure, so
            /// ClientToScreen can rewrite X and Y in place through the ref parameter.
            /// </summary>
            public int X;
            public int Y;
        }
        /// <summary>
        /// Converts a point from the client coordinates of hWnd to screen coordinates. On a
        /// multi-monitor desktop these can be negative or larger than the primary screen, which is
        /// why the edit dialog is positioned with this call rather than with WPF layout.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool ClientToScreen(IntPtr hWnd, ref PNT lpPoint);

        /// <summary>
        /// One factory is shared by playback, drag and drop, label editing and rotation. Init hands
        /// it the connection info, so content types it creates before Init do not have that info
        /// set.
        /// </summary>
        ContentTypeFactoryHelper contentTypeFactory = new ContentTypeFactoryHelper(false);

        /// <summary>
        /// The stored zoom level is divided by this value to get the 0..1 fraction that
        /// SetThumbWidth expects. For example, a zoom level of 50 gives 0.5, which gives a
        /// thumbnail width of 352 pixels.
        /// </summary>
        const double MAX_ZOOM_SLIDER_VALUE = 100.0;
        /// <summary>
        /// Number of items requested from the data layer per GetItems call, both for a full load
        /// and for each page fetched at the timeline's edges.
        /// </summary>
        const int k_nBatchSize = 2000;

        /// <summary>
        /// Snapshot of the selection, taken by GetDataLayerItems just before it clears the
        /// selection. OnDataLayerNewItems re-adds any GUID from this snapshot that comes back in a
        /// new batch.
        /// </summary>
        List<string> m_PrevSelectedItems = new List<string>();
        /// <summary>
        /// The working selection of GUIDs. Selection events edit it in place, and
        /// SetCurrentSelection replaces it with the caller's own list object, so the two then share
        /// changes.
        /// </summary>
        List<string> selectedItems = new List<string>();

        /// <summary>
        /// GUID of the item or stack that the last context menu was opened on. OnEvent and
        /// UpdateSelection reset it to "" so a menu target does not outlive the action that set it.
        /// </summary>
        String menuOnObjectGuid = "";
        private AxLBTimeline timeline;
        private NPMenuController menuController;
        /// <summary>
        /// Set by Play only after playback has started; cleared by Stop. It is also passed to the
        /// menu controller so menus can reflect what is playing.
        /// </summary>
        ILBCTPlay objCurrentlyPlaying;
        /// <summary>
        /// Local file paths of the drag most recently started from this timeline, filled by
        /// MItemsToClipboardFmt. A FilesDropped event compares against it to recognise the same
        /// files being dropped back, and always clears it.
        /// </summary>
        string[] draggedFiles;

        /// <summary>
        /// Dispatcher of the thread that called Init. UpdateTimelineObjects and
        /// RotateTimelineObjects re-post themselves to it when called from any other thread.
        /// </summary>
        Dispatcher _uiDispatcher = null;
        /// <summary>
        /// Item whose title is open in the edit-label dialog. dlg_Closed writes the edited title
        /// back and then clears this field.
        /// </summary>
        IMItem lastEditedItem;

        /// <summary>
        /// False while a popup menu or the edit-label dialog is open. It gates SetThumbWidth and
        /// the EditLabel event.
        /// </summary>
        bool _canRender = true;

        public static string[] TimelineMimeTypes
        {
            get
            {
                // Class GUIDs of the seven content types the timeline shows; NPCTHelper maps these
                // to MIME types, and the property returns them as an array on each read.
                string[] timelineContentIds = new string[]
                {
                    typeof(LBCTAudioClass).GUID.ToString(),
                    typeof(LBCTImageClass).GUID.ToString(),
                    typeof(LBCTMMSClass).GUID.ToString(),
                    typeof(LBCTNoteClass).GUID.ToString(),
                    typeof(LBCTSMSClass).GUID.ToString(),
                    typeof(LBCTVideoClass).GUID.ToString(),
                    typeof(LBCTBlogPostClass).GUID.ToString()
                };

                List<string> mimeTypes = NPCTHelper.Instance.GetMimeTypes(timelineContentIds);

                return mimeTypes.ToArray();
            }
        }

        public IMItem GetCurrentItem(string strItemGuid)
        {
            return GetItem(strItemGuid, 0);
        }

        public IMItem GetPreviousItem(string strItemGuid)
        {
            return GetItem(strItemGuid, -1);
        }

        public IMItem GetNextItem(string strItemGuid)
        {
            return GetItem(strItemGuid, 1);
        }

        /// <summary>
        /// Walks the control's object order, keeping the previous and current GUIDs, and stops one
        /// entry after the match so the next GUID is known. For [A,B,C] and B: the walk gives
        /// previous A, current B, next C, so offsets -1/0/1 return A/B/C. A match on the first
        /// entry leaves previous null, a match on the last leaves next null, and with no match
        /// current ends on the last GUID. The chosen GUID is then looked up in m_Items, giving null
        /// if the GUID was not loaded in the current batch.
        /// </summary>
        private IMItem GetItem(string strItemGuid, int nOffset)
        {
            string strPrevGUID = null;
            string strCurrGUID = null;
            string strNextGUID = null;

            bool bPrevFound = false;

            string[] guids = (timeline.Objects as string[]);

            foreach (string guid in guids)
            {
                if (!bPrevFound)
                {
                    strPrevGUID = strCurrGUID;
                    strCurrGUID = guid;

                    if (guid == strItemGuid)
                        bPrevFound = true;
                }
                else
                {
                    strNextGUID = guid;
                    break;
                }
            }

            string guidItem = null;

            if (nOffset == 0)
                guidItem = strCurrGUID;
            else if (nOffset < 0)
                guidItem = strPrevGUID;
            else
                guidItem = strNextGUID;

            IMItem ret = null;
            if (guidItem != null)
            {
                // The dictionary is also written by data layer callbacks, so even this single
                // lookup takes the same lock.
                lock (m_ItemsLock)
                {
                    ret = m_Items.ContainsKey(guidItem) ? m_Items[guidItem] : null;
                }
            }

            return ret;
        }
        #region Initialization and and Settings

        /// <summary>
        /// Must run on the UI thread: Dispatcher.CurrentDispatcher captures the calling thread's
        /// dispatcher, and every later marshalled update is posted to it. The event handler is
        /// attached before the control is stored, so events can reach OnEvent as soon as this
        /// method returns.
        /// </summary>
        public void Init(AxLBTimelineUILib.AxLBTimeline axTimeline)
        {
            _uiDispatcher = Dispatcher.CurrentDispatcher;

            axTimeline.OnEvent += new AxLBTimelineUILib.ILBEventListener_OnEventEventHandler(OnEvent);

            this.timeline = axTimeline;

            // Set the connection info object in the content type helper
            this.contentTypeFactory.SetConnInfo(NPUIGlobals.ConnectionInfo);

            this.menuController = new NPMenuController();
            this.menuOnObjectGuid = "";
            this.objCurrentlyPlaying = null;

            // Restores the saved "show empty days" choice; OnViewAlsoEmptyDays keeps the saved
            // value in step when the user toggles it.
            this.timeline.ShowEmptyItems = NPUIGlobals.WindowSettings.ShowEmptyDays;
            // Goes through the property setter, which forwards only when a control is present; the
            // control was assigned just above, so the value does get through.
            SearchPhonebookEntries = NPUIGlobals.OptionsController.SearchPhonebookEntries;
        }

        /// <summary>
        /// Accumulated data-store edge flags sent with every object update. EndReached and
        /// BeginReached add bits, and an Initial or Next load resets them to zero.
        /// </summary>
        private ENPDataStoreFlags m_nTimelineFlags = (ENPDataStoreFlags)0;

        /// <summary>
        /// ORs the new bit into the stored flags and calls the control with three null sets so that
        /// only the flags change. For example, EndOfDSIncluded followed by BeginOfDSIncluded leaves
        /// both bits set until the next full load.
        /// </summary>
        private void UpdateTimelineFlags(ENPDataStoreFlags eFlags)
        {
            m_nTimelineFlags |= eFlags;
            timeline.UpdateTimelineObjects(null, null, null, (int)m_nTimelineFlags);
        }

        public delegate void NoParamDelegate();

        private delegate IMEnum ObjectLoaderDelegate(bool ToBegin);
        private delegate void UpdateTimelineObjectsDelegate(IMEnum objsUpdated, IMEnum objsAdded, IMEnum objsDeleted);
        private delegate void RotateTimelineObjectsDelegate(IMEnum objsUpdated);

        /// <summary>
        /// Data layer callbacks may call this on another thread. In that case it queues itself
        /// asynchronously on the UI dispatcher with the same three sets and returns at once, so the
        /// caller does not wait for the control to be updated.
        /// </summary>
        private void UpdateTimelineObjects(IMEnum objsUpdated, IMEnum objsAdded, IMEnum objsDeleted)
        {
            // check if invoke is needed
            if (!_uiDispatcher.CheckAccess())
            {
                _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateTimelineObjectsDelegate(UpdateTimelineObjects), objsUpdated, objsAdded, objsDeleted);
                return;
            }

            try
            {
                // Rendering stays off and the wait cursor stays on until the finally block, which
                // restores both even when the update throws.
                this.timeline.RenderingEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                NPUIGlobals.MainWindow.ShowSelectionStatus();

                // Scrolling is stopped while objects change, then the old speed is restored after
                // the position has been put back.
                double OldScrollSpeed = timeline.ScrollSpeed;
                this.timeline.ScrollSpeed = 0.0;

                // The date and content position are captured before the update so the view can be
                // returned to the same place once the object set has changed.
                DateTime dtPos = timeline.CurrentDate;
                Int32 iPos = timeline.ContentPosition;
                this.timeline.UpdateTimelineObjects(objsUpdated, objsAdded, objsDeleted, (int)m_nTimelineFlags);

                // Reapplies the stored zoom and stack level after each update. SetThumbWidth does
                // nothing while CanRender is false, so a menu or the edit dialog being open skips
                // the zoom step.
                SetThumbWidth(NPUIGlobals.WindowSettings.TimelineZoomLevel / MAX_ZOOM_SLIDER_VALUE);
                SetStackLevel(NPUIGlobals.WindowSettings.TimelineStackLevel);

                timeline.ContentPosition = iPos;
                this.timeline.ScrollSpeed = OldScrollSpeed;

                // m_bInitialDateSet is false at startup and after SaveLastDate. The first update
                // of a new load therefore jumps to the date saved in the registry, and later
                // updates keep the date the user was viewing.
                if (m_bInitialDateSet)
                {
                    timeline.CurrentDate = dtPos;
                }
                else
                {
                    DateTime lastDateOnTimeline = GetLastDate();
                    timeline.CurrentDate = lastDateOnTimeline;
                    m_bInitialDateSet = true;
                }

                // Pushes the selection back with bUserUpdate false, so GUIDs restored from
                // m_PrevSelectedItems show as selected without moving focus or raising the
                // application-wide selection change.
                this.UpdateSelection(selectedItems, false);
            }
            catch (Exception e)
            {
                // Failures are only logged; the finally block still resets the cursor and turns
                // rendering back on.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
            finally
            {
                // Make sure that the cursor is back to NULL, so it displays the default cursor
                Mouse.OverrideCursor = null;
                this.timeline.RenderingEnabled = true;
            }
        }


        /// <summary>
        /// Marshals to the UI thread in the same way as UpdateTimelineObjects. It sends only an
        /// updated set, without the cursor, scroll and position handling, because rotation does not
        /// add or remove objects.
        /// </summary>
        private void RotateTimelineObjects(IMEnum objsUpdated)
        {
            // check if invoke is needed
            if (!_uiDispatcher.CheckAccess())
            {
                _uiDispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new RotateTimelineObjectsDelegate(RotateTimelineObjects), objsUpdated);
                return;
            }

            this.timeline.RenderingEnabled = false;
            try
            {
                // Rotate is an update operation, so no pos or stack info are needed
                timeline.UpdateTimelineObjects(objsUpdated, null, null,
                                               (int)this.m_nTimelineFlags);
            }
            finally
            {
                this.timeline.RenderingEnabled = true;
            }
        }


        /// <summary>
        /// Reads a QWord holding DateTime.ToBinary output, as written by SaveLastDate. A missing
        /// key, a missing value (read as -1) or a value that FromBinary rejects all yield
        /// DateTime.Now. A value stored with a different registry type fails the long cast, and the
        /// outer handler passes that exception on to the caller.
        /// </summary>
        public DateTime GetLastDate()
        {
            try
            {
                RegistryKey keyCurrentPos = Registry.CurrentUser.OpenSubKey(@"Software\Nokia\NokiaPhotos");
                DateTime lastDate = DateTime.Now;
                if (keyCurrentPos != null)
                {
                    long lng = (long)keyCurrentPos.GetValue("Timeline last date", -1L);
                    try
                    {
                        if (-1 != lng)
                        {
                            lastDate = DateTime.FromBinary(lng);
                        }
                    }
                    catch (System.ArgumentException)
                    {
                        // Last date was invalid, just ignore it
                    }
                }

                return lastDate;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves the control's current date, or DateTime.Now when there is no control yet.
        /// </summary>
        public void SaveLastDate()
        {
            SaveLastDate(GetCurrentDate());
        }

        /// <summary>
        /// Opens the key writable and creates it if it is absent, then stores the date as a QWord
        /// from ToBinary so GetLastDate can restore the same Kind. Clearing m_bInitialDateSet makes
        /// the next UpdateTimelineObjects jump to this saved date instead of keeping the current
        /// position.
        /// </summary>
        public void SaveLastDate(DateTime dt)
        {
            try
            {
                // Write new index and date to registry
                RegistryKey keyCurrentPos = Registry.CurrentUser.OpenSubKey(@"Software\Nokia\NokiaPhotos", true);
                if (keyCurrentPos == null)
                {
                    keyCurrentPos = Registry.CurrentUser.CreateSubKey(@"Software\Nokia\NokiaPhotos");
                }

                keyCurrentPos.SetValue("Timeline last date", dt.ToBinary(), RegistryValueKind.QWord);
                m_bInitialDateSet = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies the list to an array for the control, assigns it, then reads the control's
        /// selection back and appends any GUID not already in the field, so the field ends up
        /// holding the union of both. With bUserUpdate true it runs a delegate through
        /// Dispatcher.Invoke, which blocks until the delegate is done; the delegate focuses the
        /// selected tab and raises the global selection change.
        /// </summary>
        public void UpdateSelection(List<string> selection, bool bUserUpdate)
        {
            menuOnObjectGuid = "";
            string[] selectedItems = new string[selection.Count];

            for (int i = 0; i < selection.Count; i++)
            {
                selectedItems[i] = selection[i];
            }

            if (this.timeline != null)
            {
                this.timeline.SelectedObjects = selectedItems;
                string[] itemsSelected = (string[])this.timeline.SelectedObjects;
                foreach (string item in itemsSelected) {
                    if (!this.selectedItems.Contains(item)) {
                        this.selectedItems.Add(item);
                    }
                }
            }

            if (bUserUpdate)
            {
                this._uiDispatcher.Invoke(DispatcherPriority.Normal,
                    new NoParamDelegate(
                       () =>
                       {
                           (NPUIGlobals.MainWindow.TabControl.SelectedItem as TabItem).Focus();
                           NPUIGlobals.SelectionChanged();
                       }
                   ));
            }
        }

        /// <summary>
        /// Stores the caller's list object itself rather than a copy, so later edits made here or
        /// by the caller are seen by both; it then pushes the selection as a user update.
        /// </summary>
        public void SetCurrentSelection(List<string> selection)
        {
            this.selectedItems = selection;
            UpdateSelection(selection, true);
        }


        /// <summary>
        /// Maps a 0..1 fraction onto 64..640 pixels and clamps the result. For example, 0.25 gives
        /// 576*0.25+64 = 208, 1.5 gives 928 and is clamped to 640, and a negative fraction gives
        /// 64. Nothing happens while CanRender is false.
        /// </summary>
        public void SetThumbWidth(double fractionSize)
        {
            if (CanRender)
            {
                double thumbSize = 576 * fractionSize + 64;
                thumbSize = Math.Min(576 + 64, thumbSize);
                thumbSize = Math.Max(64, thumbSize);

                this.timeline.ThumbnailWidth = thumbSize;
            }
        }

        /// <summary>
        /// Adds a pixel delta to the current width and clamps to the same 64..640 range. Unlike
        /// SetThumbWidth it is not gated by CanRender.
        /// </summary>
        public void ChangeThumbWidth(double delta)
        {
            double thumbSize = timeline.ThumbnailWidth + delta;
            thumbSize = Math.Min(576 + 64, thumbSize);
            thumbSize = Math.Max(64, thumbSize);

            this.timeline.ThumbnailWidth = thumbSize;
        }
        /// <summary>
        /// Inverse of SetThumbWidth: a width of 352 gives (352-64)/576 = 0.5, and the limits 64 and
        /// 640 give 0 and 1.
        /// </summary>
        public double GetThumbWidth()
        {
            double thumbSize = this.timeline.ThumbnailWidth;
            double fractionSize = (thumbSize - 64) / (576);
            return fractionSize;
        }

        public void SetScrollSpeed(double speed)
        {
            if (this.timeline != null)
                this.timeline.ScrollSpeed = speed;
        }

        public double GetScrollSpeed()
        {
            if (this.timeline != null)
                return this.timeline.ScrollSpeed;
            else
                return 0.0;
        }

        /// <summary>
        /// The level is saved to the settings before it is mapped, even if it is out of range.
        /// Levels 0 to 4 select stack times 0, 10, 30, 120 and 480, and any other level leaves
        /// vStack at 0. StackTime is written only when the value differs, so reapplying the same
        /// level from UpdateTimelineObjects does not touch the control.
        /// </summary>
        public void SetStackLevel(int stackLevel)
        {
            int vStack = 0;
            NPUIGlobals.WindowSettings.TimelineStackLevel = stackLevel;
            switch (stackLevel)
            {
                case 0:
                    vStack = 0;
                    break;
                case 1:
                    vStack = 10;
                    break;
                case 2:
                    vStack = 30;
                    break;
                case 3:
                    vStack = 120;
                    break;
                case 4:
                    vStack = 480;
                    break;
            }

            if (timeline.StackTime != vStack)
                timeline.StackTime = vStack;
        }
        #endregion Initialization and and Settings

        #region Actions

        /// <summary>
        /// Sets the date and then calls Update, so the control refreshes straight away. Does
        /// nothing when there is no control.
        /// </summary>
        public void GoToDate(DateTime newdate)
        {
            if (this.timeline != null)
            {
                SetCurrentDate(newdate);
                timeline.Update();
            }
        }

        public DateTime GetCurrentDate()
        {
            if (this.timeline == null)
                return System.DateTime.Now;
            else
                return this.timeline.CurrentDate;
        }

        public int GetCurrentPos()
        {
            if (this.timeline == null)
                return 0;
            else
                return this.timeline.ContentPosition;
        }

        public string GetStatusString()
        {
            if (this.timeline == null)
                return "Timeline==null";
            else
                return this.timeline.StatusString;
        }

        /// <summary>
        /// Flips the control's setting and copies the new value into the window settings, so Init
        /// restores it next time.
        /// </summary>
        public void OnViewAlsoEmptyDays()
        {
            timeline.ShowEmptyItems = !timeline.ShowEmptyItems;
            NPUIGlobals.WindowSettings.ShowEmptyDays = timeline.ShowEmptyItems;
        }


        /// <summary>
        /// Shifts the content position by a signed amount; a negative value moves back. Does
        /// nothing when there is no control.
        /// </summary>
        public void Move(int amount)
        {
            if (this.timeline == null)
                return;
            this.timeline.ContentPosition += amount;
        }
        #endregion

        #region Utility Methods

        /// <summary>
        /// The items in the returned set carry only their GUIDs; callers such as Play and
        /// StartDragDrop populate them from the data store before reading other properties.
        /// </summary>
        public IMEnum GetSelectionAsEnum()
        {
            return GetObjectEnumFromGuids(selectedItems);
        }

        /// <summary>
        /// Returns a copy, so callers can change it without affecting the controller's selection.
        /// </summary>
        public List<string> GetSelectedItems()
        {
            return new List<string>(selectedItems);
        }

        public int GetClientWidth()
        {
            if (this.timeline == null)
                return 0;
            else
                return this.timeline.ClientSize.Width;
        }

        /// <summary>
        /// Wraps each GUID in a new item with only the GUID set and adds it without a key, so
        /// duplicate GUIDs give duplicate entries. An empty list gives an empty set.
        /// </summary>
        public IMEnum GetObjectEnumFromGuids(List<string> guids)
        {
            MEnum retVal = new MEnumClass();

            IMItem item;
            foreach (string guid in guids)
            {
                item = new MItemClass();
                item.GUID = guid;
                retVal.Add(item, Type.Missing);
            }

            return retVal;
        }

        /// <summary>
        /// A null set gives an empty list. Every element must be an IMItem, or the cast throws.
        /// </summary>
        public List<string> GetGuidListFromObjectEnum(IMEnum items)
        {
            List<string> retVal = new List<string>();

            if (items != null) {
                for (int i = 0; i < items.Count; i++) {
                    retVal.Add(((IMItem)items[i]).GUID);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Recurses into submenus first and then sets this item's target, so commands from every
        /// nested MenuItem are routed to the main window. Non-MenuItem children such as separators
        /// are skipped.
        /// </summary>
        private void SetCommandTarget(MenuItem item)
        {
            foreach (Control c in item.Items)
            {
                if (c is MenuItem)
                {
                    SetCommandTarget(c as MenuItem);
                }
            }
            item.CommandTarget = NPUIGlobals.MainWindow;
        }
        private void SetCommandTarget(ContextMenu cMenu)
        {
            foreach (Control c in cMenu.Items)
            {
                if (c is MenuItem)
                {
                    SetCommandTarget(c as MenuItem);
                }
            }
        }

        /// <summary>
        /// Unlike GoToDate there is no null check and no Update call, so the control redraws on its
        /// own schedule.
        /// </summary>
        public void SetCurrentDate(DateTime date)
        {
            timeline.CurrentDate = date;
        }

        /// <summary>
        /// Runs only for objects the control currently shows flipped. It rebuilds their tag sets so
        /// tag edits appear without flipping the objects again, and does nothing when none are
        /// flipped.
        /// </summary>
        public void TagsChanged()
        {
            string[] items = (string[])timeline.FlippedObjects;
            if (items.Length > 0)
            {
                List<string> guids = new List<string>();
                for (int i = 0; i < items.Length; i++)
                {
                    guids.Add(items[i]);
                }
                string guidsQuery = MDataStoreUtils.GetGuidsForQuery(guids);
                IMEnum itemTagEnum = GetItemTags(guidsQuery);
                timeline.UpdateFlippedObjects(itemTagEnum);
            }
        }

        /// <summary>
        /// Uses the application-wide current selection rather than this controller's list, fetches
        /// the tags of those items and asks the control to flip them.
        /// </summary>
        public void FlipSelected()
        {
            string guidsQuery = MDataStoreUtils.GetGuidsForQuery(NPUIGlobals.GetCurrentSelection());
            IMEnum itemTagEnum = GetItemTags(guidsQuery);

            timeline.FlipItem(itemTagEnum);
        }
        /// <summary>
        /// Runs two data-store queries. The first gets links whose FromGUID is in the given list,
        /// and their ToGUIDs are joined into a quoted, comma-separated list; the second gets the
        /// tags with those GUIDs. A nested loop then emits one item per matching link and tag,
        /// carrying the source item's GUID with the tag's title and type. For example, item A
        /// linked to tags T1 and T2 yields two entries with GUID A. With no links the second query
        /// is skipped and the set is empty.
        /// </summary>
        private IMEnum GetItemTags(string GUIDs)
        {
            IMEnum returnEnum = new MEnumClass();
            string Query = string.Format("Link.FromGUID in {0}", GUIDs);
            IMEnum itemRelations = MDataStoreUtils.DataStore.Get("Link.FromGUID, Link.ToGUID", Query, System.Type.Missing);
            IMItem currentItem;
            string toGuids = "";

            for (int i = 0; i < itemRelations.Count; i++)
            {
                currentItem = (IMItem)itemRelations[i];
                string toGuid = (string)currentItem.Properties["ToGUID", NPConstants.UPnP_item_namespace];
                toGuids = toGuids + "\"" + toGuid + "\",";
            }
            // Drops the trailing comma left by the loop, turning "\"g1\",\"g2\"," into
            // "\"g1\",\"g2\"" for the IN clause.
            toGuids = toGuids.TrimEnd(new char[] { ',' });
            if (toGuids != null && toGuids.Length > 0)
            {
                Query = string.Format("Tag.GUID in ({0})", toGuids);
                IMEnum relatedItems = MDataStoreUtils.DataStore.Get("Tag.Title, Tag.ItemType", Query, System.Type.Missing);
                for (int i = 0; i < itemRelations.Count; i++)
                {
                    currentItem = (IMItem)itemRelations[i];
                    string toGuid = (string)currentItem.Properties["ToGUID", NPConstants.UPnP_item_namespace];
                    for (int j = 0; j < relatedItems.Count; j++)
                    {
                        IMItem RelatedItem = (IMItem)relatedItems[j];
                        if (RelatedItem.GUID == toGuid)
                        {
                            IMItem itemTag = new MItemClass();
                            string currentItemGUID = (string)currentItem.Properties["FromGUID", NPConstants.UPnP_item_namespace];
                            itemTag.GUID = currentItemGUID;
                            String title = (string)RelatedItem.Properties["Title", NPConstants.UPnP_item_namespace];
                            String itemType = (string)RelatedItem.Properties["ItemType", NPConstants.UPnP_item_namespace];
                            itemTag.Properties["Title", NPConstants.UPnP_item_namespace] = title;
                            itemTag.Properties["ItemType", NPConstants.UPnP_item_namespace] = itemType;
                            // The schema type is set to the tag's item type, so each entry is
                            // typed as the tag even though its GUID is the tagged item's.
                            itemTag.SchemaType = itemType;
                            returnEnum.Add(itemTag, Type.Missing);
                        }
                    }
                }
            }
            return returnEnum;
        }
        /// <summary>
        /// Acts only when exactly one item is selected. It clears the control's playback object and
        /// the stored player first, then populates the media-item schema so the URI is available. A
        /// missing file produces an alert and no playback. Otherwise the content type is created,
        /// and if it reports Playback it is treated as ILBCTPlay, started, and handed to the
        /// control.
        /// </summary>
        public void Play()
        {
            if (this.selectedItems.Count == 1)
            {
                IMEnum items = GetSelectionAsEnum();
                timeline.PlaybackObject = null;
                objCurrentlyPlaying = null;

                IMItem itemClone = (IMItem)items[0];
                itemClone = MDataStoreUtils.PopulateItem(itemClone, NPConstants.ENPItemSchema.MediaItem, MDataStoreUtils.DataStore);

                string uri = (string)itemClone.Properties["URI", NPConstants.UPnP_item_namespace];

                //check if file exists
                if (!File.Exists(uri))
                {
                    //show error message
                    String sMsg = NPResourceUtilities.GetUIString("IDS_CT_ERROR_FILE_NOT_FOUND");
                    sMsg = sMsg.Replace("<file>", Path.GetFileName(uri));
                    sMsg = sMsg.Replace("<folder>", Path.GetDirectoryName(uri));
                    NPMessageBox.Show(NPUIGlobals.MainWindow, sMsg, NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), ENPMessageBoxIcon.IconAlert);

                    return;
                }

                INPContentType contentTypeBase = contentTypeFactory.Create(itemClone, false);
                if (contentTypeBase.QueryCapability((int)ENPContentTypeCapability.Playback))
                {
                    ILBCTPlay objPlay = (ILBCTPlay)contentTypeBase;
                    objCurrentlyPlaying = objPlay;
                    objPlay.Play();
                    timeline.PlaybackObject = contentTypeBase;
                }
            }
        }

        /// <summary>
        /// Does nothing when nothing was started by Play. Otherwise it stops the player and clears
        /// both the stored player and the control's playback object.
        /// </summary>
        public void Stop()
        {
            if (objCurrentlyPlaying != null)
            {
                objCurrentlyPlaying.Stop();
                objCurrentlyPlaying = null;
                timeline.PlaybackObject = null;
            }
        }

        /// <summary>
        /// True only while a player exists and reports that it is playing; a finished player still
        /// stored here gives false.
        /// </summary>
        public bool IsPlaying()
        {
            if (objCurrentlyPlaying != null && objCurrentlyPlaying.IsPlaying == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion Actions

        /// <summary>
        /// Holds a GUID only between a context-menu or stack-menu event and the next event or
        /// selection update; otherwise it is "".
        /// </summary>
        public String MenuOnObjectGuid
        {
            get
            {
                return menuOnObjectGuid;
            }
        }

        public AxLBTimelineUILib.AxLBTimeline Timeline
        {
            get
            {
                return timeline;
            }
        }

        /// <summary>
        /// Set to false when a popup menu or the edit dialog opens. contMenu_Unloaded and
        /// dlg_Closed set it back to true, and each true assignment triggers OnIdle on the timeline
        /// page even if the value was already true.
        /// </summary>
        public bool CanRender
        {
            get
            {
                return _canRender;
            }
            set
            {
                _canRender = value;

                // browser did not process redraw request when rendering was disabled
                // force redraw and paint event
                if (_canRender)
                {
                    NPUIGlobals.PageTimeline.OnIdle();
                }
            }
        }

        /// <summary>
        /// Fetches the listed display properties for all items in one call, then puts the populated
        /// items back in the order of the input by matching GUIDs, keyed by GUID. DoDragDrop blocks
        /// until the drag ends, so a drop on this same timeline is handled while draggedFiles is
        /// still set. An empty or null set starts no drag.
        /// </summary>
        private void StartDragDrop(IMEnum items)
        {
            draggedFiles = null;

            // required fields
            String sRequiredProperties = @"Item.Title, " +
                                         @"Item.URI, " +
                                         @"Item.ItemType, " +
                                         @"Item.CreationDate, " +
                                         @"Item.GUID, " +
                                         @"TextNote.Text, " +
                                         @"Message.Received, " +
                                         @"Message.ToWhom, " +
                                         @"Message.Sender, " +
                                         @"Message.MessageText";

            if (items != null && items.Count > 0)
            {
                // populate the objects for backbuffer
                IMEnum tmpItems = MDataStoreUtils.PopulateItems(items, sRequiredProperties, MDataStoreUtils.DataStore);
                IMEnum selectedItems = new MEnumClass();

                IMItem itemToPopulate;

                foreach (IMItem itemFromList in items)
                {
                    itemToPopulate = itemFromList;

                    // find the populated item
                    foreach (IMItem item in tmpItems)
                    {
                        if (itemToPopulate.GUID == item.GUID)
                        {
                            // found the populated item
                            selectedItems.Add(item, item.GUID);
                        }
                    }
                }

                DragDrop.DoDragDrop(NPUIGlobals.MainWindow, MItemsToClipboardFmt(selectedItems), System.Windows.DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// Adds an application-specific format holding the items' GUIDs to the same data object, so
        /// targets in this application receive GUIDs alongside the file list. A null or empty set
        /// leaves the data object unchanged.
        /// </summary>
        private void MItemsToClipboardFmt_NP(IMEnum objs, ref System.Windows.DataObject dtObj)
        {            
            // check for empty list
            if (objs == null || objs.Count == 0)
            {
                return;
            }

            string[] sGUIDs = new string[objs.Count];

            for (int i = 0; i < objs.Count; ++i)
            {
                sGUIDs[i] = ((IMItem)objs[i]).GUID;
            }

            // attach NPClipBoardData
            NPClipBoardData npData = new NPClipBoardData(sGUIDs);
            dtObj.SetData(NPClipBoardData.Format.Name, npData);
        }

        private System.Windows.DataObject MItemsToClipboardFmt(IMEnum objs)
        {
            // check for empty list
            if (objs == null || objs.Count == 0)
            {
                return null;
            }

            string[] drobFiles = new string[objs.Count];

            for (int i = 0; i < objs.Count; ++i)
            {
                IMItem itemx = (IMItem)objs[i];
                if (itemx != null)
                {
                    string dFile = "";
                    INPContentType ctBase = contentTypeFactory.Create(itemx, true);
                    ILBCTDragAndDrop ctDragAndDrop;
                    if (ctBase is ILBCTDragAndDrop)
                    {
                        ctDragAndDrop = (ILBCTDragAndDrop)ctBase;
                    }
                    else
                    {
                        ctBase = contentTypeFactory.Create(itemx, false);
                        if (ctBase is ILBCTDragAndDrop)
                        {
                            ctDragAndDrop = (ILBCTDragAndDrop)ctBase;
                        }
                        else
                        {
                            ctDragAndDrop = null;
                        }
                    }

                    if (ctDragAndDrop != null)
                    {
                        dFile = ctDragAndDrop.GetDropFile();
                    }

                    // An empty drop file from the content type, or no drag-and-drop support, falls
                    // back to the item's stored URI.
                    if (dFile.Length == 0)
                    {
                        dFile = (string)itemx.Properties["URI", NPConstants.UPnP_item_namespace];
                    }

                    if (dFile != null)
                    {
                        Uri MyURI = new Uri(dFile);

                        dFile = MyURI.LocalPath;

                        if (dFile.Length != 0)
                            drobFiles[i] = dFile;
                    }
                }
            }

            // Recorded before DoDragDrop starts, so the FilesDropped handler can tell whether a
            // drop is these same files.
            draggedFiles = drobFiles;

            System.Windows.DataObject DtObj = new System.Windows.DataObject(System.Windows.DataFormats.FileDrop, drobFiles);
            MItemsToClipboardFmt_NP(objs, ref DtObj);
            return DtObj;
        }

        /// <summary>
        /// Opens the detailed sub-view only when something is selected; the view itself is expected
        /// to read the selection.
        /// </summary>
        public void OpenDetailView()
        {
            if (selectedItems.Count > 0)
            {
                NPUIGlobals.CurrentView.OpenSubView(ENPViewType.DetailedView);
            }
        }

        /// <summary>
        /// Write-only. Before Init the value is dropped, and Init applies the option again itself.
        /// </summary>
        public bool SearchPhonebookEntries
        {
            set
            {
                if (timeline != null)
                {
                    timeline.SearchPhonebookEntries = value;
                }
            }
        }

        public ContentTypeFactoryHelper ContentTypeFactory {
            get {
                return contentTypeFactory;
            }
        }

        /// <summary>
        /// Counts only the items of the current load, because every GetDataLayerItems call clears
        /// the dictionary, paging requests included.
        /// </summary>
        public int ItemCount
        {
            get
            {
                return m_Items.Count;
            }
        }

        /// <summary>
        /// Returns a copy of the dictionary keys in the dictionary's own order, not the timeline's
        /// display order.
        /// </summary>
        public List<string> TimelineGUIDs
        {
            get
            {
                List<string> guids = new List<string>();
                guids.AddRange(m_Items.Keys);
                return guids;
            }
        }
        #region Event handling
        /// <summary>
        /// The control raises generic events. This handler queries the event object for the
        /// timeline event interface, releases the two IUnknown references that GetIUnknownForObject
        /// and QueryInterface each added, and ignores events without that interface. It resets
        /// menuOnObjectGuid before every event, then dispatches on the event type.
        /// </summary>
        private void OnEvent(object sender, AxLBTimelineUILib.ILBEventListener_OnEventEvent ev)
        {
            menuOnObjectGuid = "";

            // Query for the interface we are interested in
            LBTimelineUILib.ILBTimelineEvent pEvent = null;

            IntPtr ppObject;
            Guid guid = typeof(LBTimelineUILib.ILBTimelineEvent).GUID;

            //See if the event interface is provided
            IntPtr punkForQI = Marshal.GetIUnknownForObject(ev.piEvent);
            int hr = Marshal.QueryInterface(punkForQI, ref guid, out ppObject);
            // An hr of 0 is S_OK, meaning the interface is present; any failure code means the
            // event is of another kind.
            if (hr == 0)
            {
                // Timeline event found, make typecast now
                pEvent = (LBTimelineUILib.ILBTimelineEvent)ev.piEvent;
                // Release
                Marshal.Release(punkForQI);
                Marshal.Release(ppObject);
            }
            else
            {
                // Some other event, which is not interesting us in here, so release the memory and return
                Marshal.Release(punkForQI);
                return;
            }

            switch (pEvent.Type)
            {
                // normal item
                case (int)ELBTimelineEvent.ELBTimelineEvent_ContextMenuRequested:
                case (int)ELBTimelineEvent.ELBTimelineEvent_OpenStackMenuRequested:


                    // The item menu, background menu, file drop, selection, range, double-click
                    // and open-stack paths all stop the current view before acting; the
                    // closed-stack menu does not.
                    if (NPUIGlobals.CurrentView != null)
                    {
                        NPUIGlobals.CurrentView.Stop();
                    }

                    menuOnObjectGuid = pEvent.Data as String;
                    NPObjectContextMenu ncm = new NPObjectContextMenu();
                    ncm.ContextMenu.Name = "TimelineContextMenu";
                    // On the timeline the item under the pointer (the menu's guid) is located.
                    ncm.LocateOnHardDisk.Command = MainWindow.LocateOnHardDiskFromTimelineCommand;

                    menuController.ConfigurePopupMenu(ncm.ContextMenu,
                                                       objCurrentlyPlaying, menuOnObjectGuid);

                    SetCommandTarget(ncm.ContextMenu);
                    NPUIGlobals.MainWindow.Focus();
                    ncm.ContextMenu.Unloaded += new RoutedEventHandler(contMenu_Unloaded);
                    // Rendering stays off while the menu is open. The Unloaded handler attached
                    // above turns it back on when the menu goes away.
                    CanRender = false;
                    ncm.ContextMenu.IsOpen = true;
                    break;
                case (int)ELBTimelineEvent.ELBTimelineEvent_BackgroundMenuRequested: {

                        if (NPUIGlobals.CurrentView != null) {
                            NPUIGlobals.CurrentView.Stop();
                        }

                        NPTimelineBackgroundMenu np = new NPTimelineBackgroundMenu();
                        np.ContextMenu.Name = "BackgroundMenu";
                        // Passes the control's current empty-days setting to the menu controller
                        // before the background menu is configured.
                        menuController.ShowEmptyDays = timeline.ShowEmptyItems;
                        menuController.ConfigurePopupMenu(np.ContextMenu,
                            objCurrentlyPlaying, pEvent.Data as String);

                        SetCommandTarget(np.ContextMenu);
                        NPUIGlobals.MainWindow.Focus();
                        np.ContextMenu.Unloaded += new RoutedEventHandler(contMenu_Unloaded);
                        CanRender = false;
                        np.ContextMenu.IsOpen = true;
                        break;

                    }
                case (int)ELBTimelineEvent.ELBTimelineEvent_ClosedStackMenuRequested:
                    {
                        menuOnObjectGuid = pEvent.Data as String;
                        NPStackContextMenu nscm = new NPStackContextMenu();
                        nscm.ContextMenu.Name = "TimelineContextMenu";

                        menuController.ConfigurePopupMenu(nscm.ContextMenu,
                                                           objCurrentlyPlaying, menuOnObjectGuid);

                        SetCommandTarget(nscm.ContextMenu);
                        NPUIGlobals.MainWindow.Focus();
                        nscm.ContextMenu.Unloaded += new RoutedEventHandler(contMenu_Unloaded);
                        CanRender = false;
                        nscm.ContextMenu.IsOpen = true;
                        break;
                    }
                // A drop is ignored when this timeline started the drag and exactly the dragged
                // files come back. For example, dragged [a,b] and dropped [b,a] is ignored, while
                // dropped [a,c] is imported. draggedFiles is cleared in both cases, so only the
                // first drop after a drag is compared. The import runs only when CheckFiles
                // returns false, and CheckFiles may adjust the add flags through its ref
                // parameter.
                case (int)ELBTimelineEvent.ELBTimelineEvent_FilesDropped:

                    if (NPUIGlobals.FileImportController.CanImport)
                    {

                        if (NPUIGlobals.CurrentView != null) {
                            NPUIGlobals.CurrentView.Stop();
                        }

                        Nokia.MPlatform.MDataStore.EMDataStoreAddFlags uiDataStoreFlags = Nokia.MPlatform.MDataStore.EMDataStoreAddFlags.eMDataStoreDefaultFlags;
                        string[] files = (string[])pEvent.Data;
                        List<string> fileList = new List<string>();

                        fileList.AddRange(files);

                        if (draggedFiles != null) 
                        {
                            List<string> draggedFileList = new List<string>();
                            draggedFileList.AddRange(draggedFiles);
                            bool moveOnTimeline = true;

                            if (draggedFileList.Count == fileList.Count)
                            {
                                moveOnTimeline = false;
                                foreach(string draggedFilePath in fileList)
                                {
                                    if (!draggedFileList.Contains(draggedFilePath))
                                    {
                                        moveOnTimeline = true;
                                    }
                                }
                            }
                            draggedFiles = null;

                            if (!moveOnTimeline)
                            {
                                return;
                            }
                        }

                        // now try to import these files from the clipboard
                        if (!NPUIGlobals.FileImportController.CheckFiles(fileList, ref uiDataStoreFlags))
                        {
                            NPUIGlobals.FileImportController.ImportFilesToDataStore(fileList, uiDataStoreFlags);
                        }
                    }


                    break;
                case (int)ELBTimelineEvent.ELBTimelineEvent_StartDrag:

                    // do drag here
                    string[] items = (string[])pEvent.Data;
                    List<string> itemList = new List<string>();

                    foreach (string item in items)
                    {
                        itemList.Add(item);
                    }

                    StartDragDrop(GetObjectEnumFromGuids(itemList));
                    break;

                case (int)ELBTimelineEvent.ELBTimelineEvent_StackExpandAll:
                    break;
                case (int)ELBTimelineEvent.ELBTimelineEvent_StackCollapseAll:
                    break;
                case (int)ELBTimelineEvent.ELBTimelineEvent_EditLabel:

                    // Ignored while a menu or another edit dialog is open, so only one edit can
                    // run at a time.
                    if (!CanRender) break;

                    try
                    {
                        // ELBTimelineEvent_EditLabel event data is a string array which is set as following:
                        // pData[0] = Item guid
                        // pData[1] = Text location left 
                        // pData[2] = Text location top
                        // pData[3] = Text location right
                        // pData[4] = Text location bottom
                        String[] strItemGuidAndCoords = (string[])pEvent.Data;

                        int left = 0; int top = 0; int right = 0; int bottom = 0;
                        if (!Int32.TryParse(strItemGuidAndCoords[1], out left) &
                            !Int32.TryParse(strItemGuidAndCoords[2], out top) &
                            !Int32.TryParse(strItemGuidAndCoords[3], out right) &
                            !Int32.TryParse(strItemGuidAndCoords[4], out bottom))
                            break;

                        // Get the item from guid in event data
                        IMItem oItemToBeEdited = new MItemClass();
                        oItemToBeEdited.GUID = strItemGuidAndCoords[0];
                        // Populated with all properties so both the content-type capability check
                        // and the current title are available.
                        oItemToBeEdited = NPUIGlobals.ContentController.Populate(
                            oItemToBeEdited, NPConstants.ENPItemSchema.Item, ENPDataStorePopulateFlags.All,
                            MDataStoreUtils.DataStore);

                        // Init the editable text box
                        INPContentType oContentType = contentTypeFactory.CreateForCapability(oItemToBeEdited, true);

                        // Check that the item can be edited
                        if (!oContentType.QueryCapability((int)ENPContentTypeCapability.EditTitle))
                            break;

                        // Map the text location to screen coordinates
                        PNT ptTopLeft = new PNT(left, top);
                        PNT ptBottomRight = new PNT(right, bottom);
                        // Both corners are converted from the control's client area to screen
                        // pixels. For example, a client rectangle (100,200)-(300,220) in a window
                        // whose client origin is at screen (50,40) becomes (150,240)-(350,260).
                        ClientToScreen(timeline.Handle, ref ptTopLeft);
                        ClientToScreen(timeline.Handle, ref ptBottomRight);

                        // Init the edit dialog using the location given
                        NPEditLabelDialog dialog = new NPEditLabelDialog();
                        // Continuing that example, the dialog gets width 200+7 = 207, height 20+1
                        // = 21, top 240-3 = 237 and left 150-3 = 147, so it overlaps the label
                        // with a small margin.
                        dialog.Width = ptBottomRight.X - ptTopLeft.X + 7;
                        dialog.Height = ptBottomRight.Y - ptTopLeft.Y + 1;
                        dialog.Top = ptTopLeft.Y - 3;
                        dialog.Left = ptTopLeft.X - 3;
                        dialog.MinHeight = ptBottomRight.Y - ptTopLeft.Y + 1;
                        dialog.Text = (string)oItemToBeEdited.Properties["Title", NPConstants.UPnP_item_namespace];
                        dialog.Closed += new EventHandler(dlg_Closed);
                        lastEditedItem = oItemToBeEdited;

                        // Rendering stays off until dlg_Closed. If any step above throws, the
                        // catch block turns rendering back on, because the dialog that would do it
                        // was never shown.
                        CanRender = false;
                        dialog.Show();
                    }
                    catch (Exception)
                    {
                        CanRender = true;
                    }
                    break;
                // Timeline has been reached end or beginning, get more objects from data store
                case (int)ELBTimelineEvent.ELBTimelineEvent_NeedMoreData:

                    // make sure if query was successful in the first instance, if not, return
                    if (m_bBatchCompleted == true &&
                        !(m_bReachedStart == true && m_bReachedEnd == true)) 
                    {
                        // The event data says which edge was reached. The beginning asks for the
                        // previous batch unless the start was already reached; the end asks for
                        // the last-item batch unless the end was already reached. The -1 value
                        // marks that no request is needed. The guard above allows a request only
                        // after the last batch completed, and never once both edges are known.
                        ENPTimelineOutOfContent eType = (ENPTimelineOutOfContent)pEvent.Data;
                        ENPGetItemsType eNewGetType = (ENPGetItemsType)(-1);

                        if (m_bReachedStart == false && eType == ENPTimelineOutOfContent.ELBOutOfContent_Begin)
                        {
                            eNewGetType = ENPGetItemsType.ENPGetItemsType_Prev;
                        }
                        else if (m_bReachedEnd == false && eType == ENPTimelineOutOfContent.ELBOutOfContent_End)
                        {
                            eNewGetType = ENPGetItemsType.ENPGetItemsType_LastItem;
                        }

                        if (-1 != (int)eNewGetType)
                        {
                            // This request uses the id of the previous request and, not being
                            // Initial or Next, leaves the control's objects in place; it still
                            // clears the dictionary and the selection.
                            GetDataLayerItems(eNewGetType);
                        }
                    }
                    break;

                // Handle item selection change
                case (int)ELBTimelineEvent.ELBTimelineEvent_ItemSelectionChanged:

                    if (NPUIGlobals.CurrentView != null)
                    {
                        NPUIGlobals.CurrentView.Stop();
                    }

                    // check for selection
                    String[] sDeselectedItems = (pEvent.Data as object[])[0] as String[];
                    // The event data is a two-element object array: deselected GUIDs first,
                    // selected GUIDs second. When both are empty nothing changes.
                    String[] sSelectedItems = (pEvent.Data as object[])[1] as String[];
                    if (sDeselectedItems.Length <= 0 && sSelectedItems.Length <= 0)
                        break;

                    // update the items selection

                    // remove deselected items
                    int nDeselected;
                    for (nDeselected = 0; nDeselected < sDeselectedItems.Length; ++nDeselected)
                    {
                        if (selectedItems.Contains(sDeselectedItems[nDeselected]))
                        {
                            selectedItems.Remove(sDeselectedItems[nDeselected]);
                        }
                    }

                    // add selected items
                    foreach (String sSelectedItem in sSelectedItems)
                    {
                        if (!selectedItems.Contains(sSelectedItem))
                        {
                            selectedItems.Add(sSelectedItem);
                        }
                    }

                    // done updating selection, handle status and list background update
                    UpdateSelection(selectedItems, true);
                    
                    break;
                case (int)ELBTimelineEvent.ELBTimelineEvent_ItemSelectionCleared:

                    if (NPUIGlobals.CurrentView != null)
                    {
                        NPUIGlobals.CurrentView.Stop();
                    }

                    // Clears the list in place, so a list shared through SetCurrentSelection is
                    // emptied too.
                    this.selectedItems.Clear();
                    
                    UpdateSelection(selectedItems, true);
                    
                    break;
                case (int)ELBTimelineEvent.ELBTimelineEvent_RangeSelected:

                    if (NPUIGlobals.CurrentView != null)
                    {
                        NPUIGlobals.CurrentView.Stop();
                    }

                    // The two endpoints may arrive in either order. The walk in display order
                    // toggles on at the first endpoint met, adds everything up to the second and
                    // stops there. For [A,B,C,D] with endpoints D and B the selection becomes
                    // [B,C,D].
                    string guid1 = (pEvent.Data as object[])[0] as string;
                    string guid2 = (pEvent.Data as object[])[1] as string;

                    String[] arr = timeline.Objects as string[];

                    this.selectedItems.Clear();
                    bool start = false;
                    foreach (string strGuid in arr)
                    {
                        if (guid1 == strGuid || guid2 == strGuid)
                        {
                            start = !start;
                            this.selectedItems.Add(strGuid);
                            if (start == false)
                                break;
                        }
                        else if (start)
                        {
                            this.selectedItems.Add(strGuid);
                        }
                    }

                    UpdateSelection(selectedItems, true);
                    break;
                // Handle item opening
                case (int)ELBTimelineEvent.ELBTimelineEvent_DoubleClickOnItem:

                    if (NPUIGlobals.CurrentView != null)
                    {
                        NPUIGlobals.CurrentView.Stop();
                    }
                    
                    // A double click opens the detail view only when the selection is non-empty.
                    OpenDetailView();
                    
                    break;

                // Handle stack opening
                case (int)ELBTimelineEvent.ELBTimelineEvent_OpenStack:
                    if (NPUIGlobals.CurrentView != null)
                    {
                        NPUIGlobals.CurrentView.Stop();
                    }
                    break;

                //Handle zoom +/-
                case (int)ELBTimelineEvent.ELBTimelineEvent_MouseWheel:
                    // A negative wheel value zooms in by a large step, a positive one zooms out,
                    // and zero does nothing.
                    int scrollvalue = Convert.ToInt32(pEvent.Data);

                    //Zoom In
                    if (scrollvalue < 0)
                    {
                        NPUIGlobals.ZoomSliderController.ZoomInLargeChange();
                    }
                    //Zoom Out
                    else if (scrollvalue > 0)
                    {
                        NPUIGlobals.ZoomSliderController.ZoomOutLargeChange();
                    }
                    break;
                case (int)ELBTimelineEvent.ELBTimelineEvent_ShowOnMap:
                    {
                        // The first element of the event data is the item's GUID; the item is
                        // fully populated before being shown on the map.
                        string[] sAddlInfo = (string[])pEvent.Data;

                        IMItem itemToBeEdited = new MItemClass();
                        itemToBeEdited.GUID = sAddlInfo[0];
                        itemToBeEdited = NPUIGlobals.ContentController.Populate(
                            itemToBeEdited, NPConstants.ENPItemSchema.Item, ENPDataStorePopulateFlags.All,
                            MDataStoreUtils.DataStore);

                        NPUIGlobals.MainWindow.ShowItemOnTheMap(itemToBeEdited);
                        break;
                    }
                case (int)ELBTimelineEvent.ELBTimelineEvent_AddTags:
                    break;
                case (int)ELBTimelineEvent.ELBTimelineEvent_FlipSelected:
                    // Uses the application-wide selection, through FlipSelected.
                    FlipSelected();
                    break;
            }
        }

        /// <summary>
        /// Writes the title to the data store only when the dialog text differs from the stored
        /// title. It clears the edited item and turns rendering back on whether or not anything
        /// changed.
        /// </summary>
        void dlg_Closed(object sender, EventArgs e)
        {
            // draws back the label on the timeline
            if (lastEditedItem != null)
            {
                string val = (string)lastEditedItem.Properties["Title", NPConstants.UPnP_item_namespace];
                string newval = (sender as NPEditLabelDialog).Text;
                if (val != newval)
                {
                    lastEditedItem.Properties["Title", NPConstants.UPnP_item_namespace] = newval;
                    MDataStoreUtils.DataStore.Update(lastEditedItem, 0);
                }
            }
            lastEditedItem = null;

            // set the canvas status to Rendering can continue
            CanRender = true;
        }

        private void contMenu_Unloaded(object sender, RoutedEventArgs e)
        {
            // Runs when any of the popup menus closes and turns rendering back on.
            CanRender = true;
        }
        #endregion Event handling

        #region DataLayer Integration

        /// <summary>
        /// Has to be set before GetDataLayerItems is called, since every request goes through it.
        /// </summary>
        Nokia.Photos.INPDataLayer m_DataLayer = null;
        public Nokia.Photos.INPDataLayer DataLayer
        {
            set
            {
                m_DataLayer = value;
            }
        }

        /// <summary>
        /// Guards m_Items between data layer callbacks, GetItem and the reset in GetDataLayerItems.
        /// </summary>
        private object m_ItemsLock = new object();             // lock for items dictionary
        private Dictionary<string, IMItem> m_Items = new Dictionary<string, IMItem>();

        /// <summary>
        /// Id returned by the latest GetItems call; paging requests pass it back as the previous
        /// request id.
        /// </summary>
        private Guid m_GetItemsGuid = Guid.Empty;                                // request id for GetItems

        public Guid GetDataLayerItems(Guid guidPrevGuid)
        {
            return GetDataLayerItems(guidPrevGuid, ENPGetItemsType.ENPGetItemsType_Next);
        }

        public Guid GetDataLayerItems(ENPGetItemsType eType)
        {
            return GetDataLayerItems(m_GetItemsGuid, eType);
        }

        /// <summary>
        /// Initial and Next are full loads. If a load is already positioned, the current date is
        /// saved first, so GetLastDate below returns it and the reload opens at the same date. The
        /// control is then emptied and the edge flags are reset. Every request type marks the batch
        /// incomplete, sorts by import or creation date to match the view order, saves and clears
        /// the selection, clears the dictionary, and stores the new request id.
        /// </summary>
        public Guid GetDataLayerItems(Guid guidPrevGuid, ENPGetItemsType eType)
        {
            if (this.timeline == null)
                return Guid.Empty;

            switch (eType)
            {
                case ENPGetItemsType.ENPGetItemsType_Initial:
                case ENPGetItemsType.ENPGetItemsType_Next:
                    if (m_bInitialDateSet)
                    {
                        SaveLastDate();
                    }

                    // initial load clear the timeline
                    timeline.SetTimelineObjects(new MEnumClass(), 0, Convert.ToInt32(NPUIGlobals.ViewOrder));
                    // The edge flags and markers apply to one full load; paging requests keep
                    // them.
                    m_nTimelineFlags = 0;

                    m_bReachedStart = false;
                    m_bReachedEnd = false;
                    break;

                default:
                    break;
            }

            // reset the completed flag
            m_bBatchCompleted = false;

            // setup search attributes based on current sorting order
            ENPSortTypes ePrimarySort = 0;
            if (NPUIGlobals.ViewOrder == ENPGetObjectFlags.CompareImportDate)
            {
                ePrimarySort = ENPSortTypes.ENPSortTypes_ImportDate;
            }
            else
            {
                ePrimarySort = ENPSortTypes.ENPSortTypes_CreationDate;
            }

            Object pDate = null;
            switch (eType)
            {
                case ENPGetItemsType.ENPGetItemsType_Initial:
                case ENPGetItemsType.ENPGetItemsType_Next:
                    // Only full loads pass a start date. Prev and LastItem pass null and rely on
                    // the previous request id instead.
                    pDate = GetLastDate();
                    break;
                case ENPGetItemsType.ENPGetItemsType_Prev:
                    break;
                case ENPGetItemsType.ENPGetItemsType_LastItem:
                    break;
            }

            // store the selection
            m_PrevSelectedItems.Clear();
            m_PrevSelectedItems.AddRange(selectedItems);
            selectedItems.Clear();

            // clear the current items
            lock (m_ItemsLock)
            {
                m_Items.Clear();
            }

            return (m_GetItemsGuid = m_DataLayer.GetItems(eType, k_nBatchSize, 
                    guidPrevGuid, pDate, ePrimarySort, true));
        }

        /// <summary>
        /// Inserts or replaces each item by GUID and re-adds any GUID from the saved selection, all
        /// under the items lock. The added set is then handed to UpdateTimelineObjects, which moves
        /// to the UI thread if needed and reapplies the selection there.
        /// </summary>
        public void OnDataLayerNewItems(MEnum spEnum)
        {
            // add new items to items dictionary
            // and retain the previous selection
            lock (m_ItemsLock)
            {
                foreach (MItem item in spEnum)
                {
                    if (m_Items.ContainsKey(item.GUID))
                    {
                        m_Items[item.GUID] = item;
                    }
                    else
                    {
                        m_Items.Add(item.GUID, item);
                    }

                    if (m_PrevSelectedItems.Contains(item.GUID))
                    {
                        selectedItems.Add(item.GUID);
                    }
                }
            }

            // update the timeline with new objects
            UpdateTimelineObjects(null, spEnum, null);
        }

        /// <summary>
        /// GUIDs of items that RotateSelected already redrew. The next update notification for each
        /// is dropped once, and the list itself is used as the lock.
        /// </summary>
        private List<string> _ignoreList = new List<string>();

        /// <summary>
        /// Ignored GUIDs are removed from the incoming set and from the ignore list, so each GUID
        /// filters exactly one notification. The remaining items are upserted into the dictionary
        /// and sent to the control as updates; new GUIDs are added but not selected.
        /// </summary>
        public void OnDataLayerUpdatedItems(MEnum spEnum)
        {
            lock (_ignoreList)
            {
                if (_ignoreList.Count > 0)
                {
                    // remove the rotated items from updatelist so that the thumbnail update won't happen
                    List<int> idxWanted = new List<int>();
                    for (int i = 0; i < spEnum.Count; i++)
                    {
                        if (_ignoreList.Contains(((MItem)spEnum[i]).GUID))
                        {
                            idxWanted.Add(i);
                            _ignoreList.Remove(((MItem)spEnum[i]).GUID);
                        }
                    }
                    foreach (int idx in idxWanted)
                    {
                        spEnum.Remove(idx);
                    }
                }
            }

            // update the items in the items dictionary
            // no need to update the selection as we have no new items
            lock (m_ItemsLock)
            { 
                foreach (MItem item in spEnum)
                {
                    if (m_Items.ContainsKey(item.GUID))
                    {
                        m_Items[item.GUID] = item;
                    }
                    else
                    {
                        m_Items.Add(item.GUID, item);
                    }
                }
            }

            // update the timeline with updated objects
            UpdateTimelineObjects(spEnum, null, null);
        }

        /// <summary>
        /// GUIDs missing from the dictionary are ignored here, but the whole set is still passed to
        /// the control for removal.
        /// </summary>
        public void OnDataLayerDeletedItems(MEnum spEnum)
        {
            // delete handling
            lock (m_ItemsLock)
            {
                foreach (MItem item in spEnum)
                {
                    if (m_Items.ContainsKey(item.GUID))
                    {
                        m_Items.Remove(item.GUID);
                    }
                }
            }

            // delete from the timeline
            UpdateTimelineObjects(null, null, spEnum);
        }

        public void OnDataLayerInfo(ENPDataLayerInfo eInfo)
        {
            switch (eInfo)
            {
                case ENPDataLayerInfo.ENPDataLayerInfo_CompleteQuery:
                    // Allows NeedMoreData paging again and lets listeners refresh, since the
                    // selection may have been restored in this batch.
                    m_bBatchCompleted = true;
                    NPUIGlobals.SelectionChanged();
                    break;
                case ENPDataLayerInfo.ENPDataLayerInfo_EndReached:
                    {
                        m_bReachedEnd = true;
                        // Records the edge so NeedMoreData stops asking past it, and adds the
                        // matching flag to the control's objects.
                        UpdateTimelineFlags(ENPDataStoreFlags.EndOfDSIncluded);
                        break;
                    }
                case ENPDataLayerInfo.ENPDataLayerInfo_BeginReached:
                    {
                        m_bReachedStart = true;
                        UpdateTimelineFlags(ENPDataStoreFlags.BeginOfDSIncluded);
                        break;
                    }
            }
        }

        /// <summary>
        /// False at startup and after SaveLastDate; set true by the first update of a load, when
        /// the timeline jumps to the saved date.
        /// </summary>
        private bool m_bInitialDateSet;
        /// <summary>
        /// Set by the data layer's begin and end notifications and reset by each full load;
        /// NeedMoreData stops paging once both are set.
        /// </summary>
        private bool m_bReachedStart;
        private bool m_bReachedEnd;
        /// <summary>
        /// False from each request until the data layer reports CompleteQuery; it blocks
        /// overlapping paging requests.
        /// </summary>
        private bool m_bBatchCompleted;

        /// <summary>
        /// Direct pass-through to the control, with no null check.
        /// </summary>
        public DateTime CurrentDate
        {
            get
            {
                return timeline.CurrentDate;
            }
            set
            {
                timeline.CurrentDate = value;
            }
        }
        #endregion DataLayer Integration

        #region Rotation Methods

        public void RotateSelectedRight()
        {
            RotateSelected((int)ENPRotationTypes.ENPRotationType_270);               // rotate image 270
        }

        public void RotateSelectedLeft()
        {
            RotateSelected((int)ENPRotationTypes.ENPRotationType_90);                    // rotate image 90
        }

        /// <summary>
        /// Populates the selected items, and for each whose content type supports rotation and
        /// reports a rotation type other than None, sets DrawRotation and adds the GUID to the
        /// ignore list. The whole populated set, including items that were not changed, is then
        /// sent to the control as updates. The local selectedItems shadows the field, and the field
        /// is not modified.
        /// </summary>
        private void RotateSelected(int iRotation)
        {
            // get the items from data store. This is required as we need all the media items, 
            // not only the selected ones
            IMEnum selectedItems = MDataStoreUtils.PopulateItems(
                        GetSelectedItems(), NPConstants.ENPItemSchema.Item, MDataStoreUtils.DataStore);

            for (int i = 0; i < selectedItems.Count; i++)
            {
                INPContentType objContentType;
                objContentType = contentTypeFactory.Create((IMItem)selectedItems[i], true);
                if (objContentType is ILBCTRotate)
                {
                    ENPRotationTypes eRotate = (ENPRotationTypes)((ILBCTRotate)objContentType).RotateType();
                    if (eRotate != ENPRotationTypes.ENPRotationType_None)
                    {
                        ((IMItem)selectedItems[i]).Properties["DrawRotation", NPConstants.UPnP_nokia_photos_namespace] = iRotation;
                        lock (_ignoreList)
                        {
                            _ignoreList.Add(((IMItem)selectedItems[i]).GUID);
                        }
                    }
                }
            }
            RotateTimelineObjects(selectedItems);
        }
        #endregion

        /// <summary>
        /// This method checks if the item added is in a stack. If Yes, it expands the stack
        /// </summary>
        /// <param name="item"></param>
        public void ExpandStackIfNeeded(string item)
        {
            // Bit of the control's stack status that decides whether the stack-opening path below
            // runs.
            const int vStackObjectVisibleFlag = 2;

            try
            {
                // Stacking is off when StackTime is 0, so there is nothing to open.
                if (Timeline != null && Timeline.StackTime != 0)
                {
                    int stackStatus = NPUIGlobals.TimelineController.Timeline.GetStackStatus();
                    bool isObjectStacked = ((stackStatus & vStackObjectVisibleFlag) > 0) ? true : false;

                    if (isObjectStacked)
                    {
                        // Selects the stack holding the main window's ItemToSelect. Opening the
                        // stacks and selecting the given item is queued at Loaded priority, so it
                        // runs after this method has returned.
                        Timeline.SelectStackContainingItem(NPUIGlobals.MainWindow.ItemToSelect.GUID);
                        _uiDispatcher.BeginInvoke(DispatcherPriority.Loaded, new NoParamDelegate(
                                   () =>
                                   {
                                       Timeline.OpenSelectedStacks();
                                       string[] itemsSelected = new string[1];
                                       itemsSelected[0] = item;
                                       timeline.SelectedObjects = itemsSelected;
                                   }
                            ));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged as warnings only; the caller carries on.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(ex);
            }
        }
    }
}
