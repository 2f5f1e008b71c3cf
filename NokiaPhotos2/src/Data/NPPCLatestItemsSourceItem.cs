/*
 * Pins the item count shown for the latest images and videos album while a content replacement is
 * still reaching the data layer. ReplaceContents filters the new items by the data layer's
 * item-type filter and records how far the filtered count differs from the current base count. It
 * then pushes the new GUIDs to the data layer and the store and pins ItemCount to the filtered
 * count. UpdatedItemCount is fed the data layer's counts; it works off the recorded difference and
 * drops the pin once that difference reaches zero and the base count matches the target.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.DataStoreLib;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// A special PCAlbum that shows the Latest Images and Videos
    /// I.e. the ones sorted by capture date.
    /// This ia an place-holder although does special things to expose this information to
    /// user AND update the LatestImages and videos data that the datalayer uses. This is 
    /// because its name cannot be changed, and its contents cannot be modified either.
    /// </summary>
    public class NPPCLatestItemsSourceItem : NPPCAlbumSourceItem
    {
        /// <summary>
        /// The last count passed to UpdatedItemCount. It starts at 0, so the first call sees the
        /// whole count as a change.
        /// </summary>
        int m_nPreviousDataLayerCount = 0;
        /// <summary>
        /// The part of the count change from the last replacement that the data layer has not yet
        /// reported.
        /// </summary>
        int m_nReplaceAdjustment = 0;
        /// <summary>
        /// The count that ItemCount reports while a replacement is pending; null means the base
        /// count is used.
        /// </summary>
        int? m_nPostReplaceTarget = null;

        public NPPCLatestItemsSourceItem(NPSourceItem parent)
            : base(NPResourceUtilities.GetUIString("IDS_LATEST_IMAGES_AND_VIDEOS"), parent)
        {
            _canRename = false;
            m_bCanDelete = false;
            m_eType = ENPSourceItemType.PCAlbumLatestImages;
        }

        public override int ItemCount
        {
            get
            {
                if (m_nPostReplaceTarget == null)
                {
                    return base.ItemCount;
                }
                return m_nPostReplaceTarget.Value;
            }
        }

        protected override string _name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        public void UpdatedItemCount(int nNewCount)
        {
            // For example, with a base count of 10, a replacement with 7 allowed items sets the
            // adjustment to -3 and the target to 7. If the data layer then reports 7 after last
            // reporting 10, the difference is -3, the adjustment becomes 0, and the pin is cleared
            // once the base count is also 7.
            int nDiff = nNewCount - m_nPreviousDataLayerCount;
            m_nPreviousDataLayerCount = nNewCount;

            if (m_nPostReplaceTarget != null)
            {
                m_nReplaceAdjustment -= nDiff;

                if (m_nReplaceAdjustment == 0 && base.ItemCount == m_nPostReplaceTarget)
                {
                    m_nPostReplaceTarget = null;
                }
            }
        }

        static IEnumerable<string> ConvertToGuidList(IMEnum items)
        {
            List<string> list = new List<string>();
            if (items != null)
            {
                foreach (IMItem item in items)
                {
                    list.Add(item.GUID);
                }
            }
            return list;
        }

        public void ReplaceContents(IMEnum items, IMDataStore datastore)
        {
            MEnum allowedItems = new MEnumClass();
            foreach (IMItem item in items)
            {
                // Items without an ItemType have it loaded from the store, so every item can be
                // checked against the filter.
                if (!item.Properties.KeyExists("ItemType", "http://sw.nokia.com/MdE"))
                {
                    MDataStoreUtils.PopulateItem(item, "Item.ItemType", datastore);
                }
                string itemType = System.Convert.ToString(item.Properties["ItemType", "http://sw.nokia.com/MdE"]);
                if (Photos.NPFilterController.ItemTypeInFilter(itemType, NPUIGlobals.DataLayer.ItemTypes))
                {
                    allowedItems.Add(item, item.GUID);
                }
            }
            m_nReplaceAdjustment = allowedItems.Count - base.ItemCount;
            // The data layer and the store get every item, while the pinned count uses only the
            // items that pass the filter.
            NPUIGlobals.DataLayer.LatestImagesAndVideos = ConvertToGuidList(items);
            MDataStoreUtils.ReplaceLatestImagesAndVideos(items, datastore);
            // When the filtered count already equals the base count, no change is expected, so no
            // pin is set.
            if (m_nReplaceAdjustment == 0)
            {
                m_nPostReplaceTarget = null;
            }
            else
            {
                m_nPostReplaceTarget = allowedItems.Count;
            }
        }

        public void ReplaceContents(List<string> items, IMDataStore datastore)
        {
            // ItemType is loaded for all GUIDs in one call, so the other overload seldom needs to
            // load it per item.
            IMEnum newItems = MDataStoreUtils.PopulateItems(items, "Item.ItemType", datastore);
            this.ReplaceContents(newItems, datastore);
        }
    }
}
