/*
 * Keeps a set of albums keyed by unique id and reports how many items they hold together. The
 * albums and the count snapshot are guarded by one lock on m_ItemGroupCounts. Adding an album
 * queues an album filter refresh on the main window's dispatcher. ItemCount is always derived: a
 * single album gives its own count, while several albums with more than one item in total query
 * the data store. That query is repeated only when any album's count has changed since the last
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.Data
{
    // this class stores a multi-source CollectionSourceItems.  The  
    // items come from other sources, such as albums, events, and contact networks
    // as opposed to normal ItemGroups (folders) which can store items dynamically:
    public class NPPCAlbumMultiSourceItem : NPPCAlbumSourceItem
    {
        /// <summary>
        /// Albums keyed by UniqueId; the code locks m_ItemGroupCounts, not this dictionary, when
        /// reading or changing it.
        /// </summary>
        private Nokia.Photos.NPItemGroupDict m_ItemGroups = new Nokia.Photos.NPItemGroupDict();
        /// <summary>
        /// Snapshot of each album's ItemCount taken at the last recompute, compared later to tell
        /// whether the data store query must run again.
        /// </summary>
        private Dictionary<string, int> m_ItemGroupCounts = new Dictionary<string,int>();
        /// <summary>
        /// Cached result; null means it was never computed, which forces the first query.
        /// </summary>
        private int? m_nMultiAlbumItemCount = null;

        public NPPCAlbumMultiSourceItem(String name, NPSourceItem parent) :
            base(name, parent)
        {
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can enumerate it without holding the
        /// lock.
        /// </summary>
        public List<string> AlbumGuids
        {
            get
            {
                List<string> albumGuids = new List<string>();
                lock (m_ItemGroupCounts)
                {
                    albumGuids.AddRange(m_ItemGroups.Keys);
                }
                return albumGuids;
            }
        }


        /// <summary>
        /// An album whose UniqueId is already present is ignored.
        /// </summary>
        public void AddAlbum(Nokia.Photos.NPItemGroup ig)
        {
            bool bAdded = false;
            lock (m_ItemGroupCounts)
            {
                if (!m_ItemGroups.ContainsKey(ig.UniqueId))
                {
                    m_ItemGroups.Add(ig.UniqueId, ig);
                    bAdded = true;
                }
            }


            // The filter update runs later on the UI thread, and only when an album was really
            // added and this source is the one selected; any exception there is only logged.
            NPUIGlobals.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (NoParamDelegate)delegate()
            {
                try
                {
                    if (bAdded && NPUIGlobals.Sources.SelectedItem == this)
                    {
                        NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.Album, this.AlbumGuids, null, true, true);
                    }
                }
                catch (Exception ex)
                {
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                }
            });
        }

        /// <summary>
        /// Removing an album not in the list is a no-op. Returns one of the albums left, or null
        /// when none is left.
        /// </summary>
        public Nokia.Photos.NPItemGroup RemoveAlbum(Nokia.Photos.NPItemGroup ig)
        {
            lock (m_ItemGroupCounts)
            {
                m_ItemGroups.Remove(ig.UniqueId);
                // Returns the first value the dictionary enumerates, so which album comes back
                // depends on dictionary order.
                foreach (Nokia.Photos.NPItemGroup item in m_ItemGroups.Values)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Caller holds the lock. Example: snapshot {A:3, B:5} and album A now reports 4 gives
        /// true; an album missing from the snapshot or a different album count also gives true.
        /// </summary>
        private bool HasItemGroupCountsChanged()
        {
            if (!m_nMultiAlbumItemCount.HasValue)
            {
                return true;
            }

            if (m_ItemGroups.Count != m_ItemGroupCounts.Count)
            {
                return true;
            }

            foreach (string strGuid in m_ItemGroups.Keys)
            {
                if (m_ItemGroupCounts.ContainsKey(strGuid))
                {
                    Nokia.Photos.NPItemGroup item = m_ItemGroups[strGuid];
                    int n = m_ItemGroupCounts[strGuid];
                    if (n == item.ItemCount)
                        continue;
                    else
                        return true;
                }
                else
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the whole snapshot with current counts; caller holds the lock.
        /// </summary>
        private void UpdateItemGroupCounts()
        {
            m_ItemGroupCounts.Clear();
            foreach(string strGuid in m_ItemGroups.Keys)
            {
                Nokia.Photos.NPItemGroup item = m_ItemGroups[strGuid];
                m_ItemGroupCounts.Add(strGuid, item.ItemCount);
            }
        }

        /// <summary>
        /// Builds the GUID list for the IN clause. One album gives its GUID unquoted, none gives
        /// null, and [a, b] gives "a","b" with each quoted.
        /// </summary>
        private string AlbumGuidsList
        {
            get
            {
                string strGuids = null;
                List<string> guids = this.AlbumGuids;
                if (1 == guids.Count)
                {
                    strGuids = guids[0];
                }
                else if (guids.Count > 1)
                {
                    // Capacity estimate assumes every GUID is the length of the first one plus
                    // quotes and a comma.
                    System.Text.StringBuilder strbld = new System.Text.StringBuilder(guids.Count * (guids[0].Length + 3) + 1);
                    foreach (string strGuid in guids)
                    {
                        strbld.AppendFormat("\"{0}\",", strGuid);
                    }
                    strGuids = strbld.ToString();
                    // Drops the trailing comma left by the loop.
                    strGuids = strGuids.Substring(0, strGuids.Length - 1);
                }

                return strGuids;
            }
        }

        /// <summary>
        /// Plain sum of per-album counts, used to decide whether the data store query is needed.
        /// </summary>
        private int TotalItemsInAlbums()
        {
            int n = 0;
            lock (m_ItemGroupCounts)
            {
                foreach (string strGuid in m_ItemGroups.Keys)
                {
                    Nokia.Photos.NPItemGroup items = m_ItemGroups[strGuid];
                    n += items.ItemCount;
                }
            }
            return n;
        }

        private int MultiAlbumItemCount
        {
            get
            {

                // With exactly one album its own count is used directly, with no query and no
                // snapshot update.
                if (1 == m_ItemGroups.Count)
                {
                    lock (m_ItemGroupCounts)
                    {
                        foreach (Nokia.Photos.NPItemGroup item in m_ItemGroups.Values)
                        {
                            this.m_nMultiAlbumItemCount = item.ItemCount;
                        }
                    }
                }
                else
                {
                    int nTotalItemsInAlbums = TotalItemsInAlbums();
                    // Totals of 0 or 1 are used as they are. Only larger totals reach the data
                    // store query instead of the sum.
                    if (nTotalItemsInAlbums > 1)
                    {
                        bool bChanged = false;
                        lock (m_ItemGroupCounts)
                        {
                            // Checking and re-snapshotting under the same lock means the next call
                            // compares against these counts. If nothing changed, the cached value
                            // from the last query is reused.
                            bChanged = this.HasItemGroupCountsChanged();
                            this.UpdateItemGroupCounts();
                        }

                        if (bChanged)
                        {
                            string strLinkFilter = "LINKS FROM Album as myAlbum WHERE myAlbum. GUID IN (" + this.AlbumGuidsList + ")";
                            string strFilter = strLinkFilter;
                            string strItemTypeFilter = NPUIGlobals.DataLayer.ItemTypeFilter;
                            // Narrows the query by the data layer's item type filter when one is
                            // set.
                            if (strItemTypeFilter != null)
                            {
                                strFilter = strFilter + " AND " + strItemTypeFilter;
                            }

                            IMEnum enumerator = DataStore.Get("Item.GUID", strFilter, null);
                            m_nMultiAlbumItemCount = enumerator.Count;
                        }
                    }
                    else
                    {
                        m_nMultiAlbumItemCount = nTotalItemsInAlbums;
                    }
                }
                return m_nMultiAlbumItemCount.Value;
            }
        }

        public override int ItemCount
        {
            get
            {
                return MultiAlbumItemCount;
            }

            // Assignments are ignored; the count is always computed by MultiAlbumItemCount.
            set
            {
            }
        }

        private delegate void NoParamDelegate();
    }
}
