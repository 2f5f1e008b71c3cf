/*
 * Caches datastore items by GUID in three partitions: all items, items with a latitude or
 * longitude, and items with neither. Each partition has its own lock, dictionary and completeness
 * flag. Populate fills one partition and marks it complete. IsCached can build a missing view from
 * the others, either merging the geo and non-geo sets into the all set or splitting the all set by
 * lat/long, and then empties the source partitions. AddItem and DeleteItem work on the all
 * partition during a single query and on the geo/non-geo pair otherwise. CacheContains finds an
 * item and can merge an update into the cached copy. Where several locks are held, they are taken
 * in the order geo, non-geo, all.
 */
using System;
using System.Collections.Generic;
using Nokia.MPlatform.MItems;

namespace Nokia.Photos
{
	internal class NPItemCache
	{
		/// <summary>
		/// m_bComplete is set only by Populate and by IsCached after a rebuild, and it is cleared
		/// by Clear. Adding items one at a time leaves it unchanged.
		/// </summary>
		class NPItemCacheData
		{
			public bool m_bComplete = false;
			public object m_Lock = new object();
			public Dictionary<string, IMItem> m_Dict = new Dictionary<string, IMItem>();
		}
		/// <summary>
		/// Slots are created on first use by GetItemCache. The CacheContains overloads read the
		/// array directly, so they treat a null slot as an empty partition.
		/// </summary>
		NPItemCacheData[] m_ItemCache = new NPItemCacheData[(int)ENPQueryType._COUNT];

		public NPItemCache()
		{
		}

		public static int GetIndex(bool? bGeoOnly)
		{
			if (bGeoOnly == null)
			{
				return (int)ENPQueryType.AllItems;
			}
			if (bGeoOnly == true)
			{
				return (int)ENPQueryType.GeoItems;
			}
			return (int)ENPQueryType.NonGeoItems;
		}

		NPItemCacheData GetItemCache(bool? bGeoOnly)
		{
			return GetItemCache(NPItemCache.GetIndex((bGeoOnly)));
		}

		NPItemCacheData GetItemCache(int nIndex)
		{
			if (m_ItemCache[nIndex] == null)
			{
				m_ItemCache[nIndex] = new NPItemCacheData();
			}

			return m_ItemCache[nIndex];
		}

		/// <summary>
		/// Clearing first means the copy cannot meet a duplicate key, because the keys of newCache
		/// are already distinct.
		/// </summary>
		public void Populate(bool? bGeoOnly, Dictionary<string, MItem> newCache)
		{
			NPItemCacheData cacheData = this.GetItemCache((bGeoOnly));

			lock (cacheData.m_Lock)
			{
				cacheData.m_Dict.Clear();
				foreach (KeyValuePair<string, MItem> kvp in newCache)
				{
					cacheData.m_Dict.Add(kvp.Key, kvp.Value);
				}
				cacheData.m_bComplete = true;
			}
		}

		/// <summary>
		/// Returns whether the requested partition can be served complete, deriving it from the
		/// other partitions when possible. For example, if geo and non-geo are both complete,
		/// IsCached(null) copies both into the all set, empties them and returns true. A later
		/// IsCached(true) then finds geo incomplete and the all set complete, so it splits the all
		/// set back and empties it. Any exception, such as Dictionary.Add meeting a GUID present in
		/// both sets, gives false.
		/// </summary>
		public bool IsCached(bool? bGeoOnly)
		{
			try
			{
				bool bComplete = false;
				NPItemCacheData ItemCacheGeo = this.GetItemCache(true);
				lock (ItemCacheGeo.m_Lock)
				{
					NPItemCacheData ItemCacheNonGeo = this.GetItemCache(false);
					lock (ItemCacheNonGeo.m_Lock)
					{
						NPItemCacheData ItemCacheAll = this.GetItemCache(null);
						// This locks the data object's m_Lock, so it also excludes Clear and
						// AddItemToCache on the "all" set.
						lock (ItemCacheAll.m_Lock)
						{
							NPItemCacheData selectedDictCacheData = GetItemCache((bGeoOnly));
							bComplete = selectedDictCacheData.m_bComplete;
							if (!bComplete)
							{
								if (bGeoOnly == null)
								{
									if (ItemCacheGeo.m_bComplete && ItemCacheNonGeo.m_bComplete)
									{
										ItemCacheAll.m_Dict.Clear();
										foreach (KeyValuePair<string, IMItem> kvp in ItemCacheGeo.m_Dict)
										{
											ItemCacheAll.m_Dict.Add(kvp.Key, kvp.Value);
										}
										// Each source is emptied and marked incomplete right after
										// it is copied, so once the merge is done only the all
										// partition holds these items.
										Clear(ItemCacheGeo);
										foreach (KeyValuePair<string, IMItem> kvp in ItemCacheNonGeo.m_Dict)
										{
											ItemCacheAll.m_Dict.Add(kvp.Key, kvp.Value);
										}
										Clear(ItemCacheNonGeo);
										ItemCacheAll.m_bComplete = true;
										bComplete = true;
									}
								}
								else
								{
									if (ItemCacheAll.m_bComplete)
									{
										ItemCacheGeo.m_Dict.Clear();
										ItemCacheNonGeo.m_Dict.Clear();
										foreach (KeyValuePair<string, IMItem> kvp in ItemCacheAll.m_Dict)
										{
											// An item goes to the geo set if either coordinate is
											// present. Only items with neither lat nor long go to
											// the non-geo set.
											object objLat = (kvp.Value.Properties)["lat", "http://www.w3.org/2003/01/geo/wgs84_pos#"];
											object objLong = (kvp.Value.Properties)["long", "http://www.w3.org/2003/01/geo/wgs84_pos#"];
											if (objLat == null && objLong == null)
											{
												ItemCacheNonGeo.m_Dict.Add(kvp.Key, kvp.Value);
											}
											else
											{
												ItemCacheGeo.m_Dict.Add(kvp.Key, kvp.Value);
											}
										}
										Clear(ItemCacheAll);
										ItemCacheNonGeo.m_bComplete = true;
										ItemCacheGeo.m_bComplete = true;
										bComplete = true;
									}
								}
							}
						}
					}
				}

				return bComplete;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the dictionary's value collection, which shows later changes to the partition
		/// rather than a snapshot.
		/// </summary>
		public Dictionary<string, IMItem>.ValueCollection GetItems(bool? bGeoOnly)
		{
			NPItemCacheData cacheData = this.GetItemCache((bGeoOnly));

			lock (cacheData.m_Lock)
			{
				return cacheData.m_Dict.Values;
			}
		}

		/// <summary>
		/// Also resets the completeness flag, so a later IsCached for this partition must rebuild
		/// it from the others or return false.
		/// </summary>
		static void Clear(NPItemCacheData cacheData)
		{
			lock (cacheData.m_Lock)
			{
				cacheData.m_Dict.Clear();
				cacheData.m_bComplete = false;
			}
		}

		public void ClearAll()
		{
			Clear(this.GetItemCache(null));
			Clear(this.GetItemCache(true));
			Clear(this.GetItemCache(false));
		}

		/// <summary>
		/// Adding a GUID that is already present replaces the stored item, so repeated events for
		/// one item keep a single entry.
		/// </summary>
		static void AddItemToCache(NPItemCacheData cacheData, IMItem item)
		{
			lock (cacheData.m_Lock)
			{
				if (cacheData.m_Dict.ContainsKey(item.GUID))
				{
					cacheData.m_Dict[item.GUID] = item;
				}
				else
				{
					cacheData.m_Dict.Add(item.GUID, item);
				}
			}
		}

		/// <summary>
		/// Outside a single query, the item is filed by its current lat/long, the same test
		/// IsCached uses when splitting. The partition's completeness flag is not touched.
		/// </summary>
		public void AddItem(IMItem item, bool bRunningSingleQuery)
		{
			if (!bRunningSingleQuery)
			{
				object objLat = (item.Properties)["lat", "http://www.w3.org/2003/01/geo/wgs84_pos#"];
				object objLong = (item.Properties)["long", "http://www.w3.org/2003/01/geo/wgs84_pos#"];
				if (objLat == null && objLong == null)
				{
					AddItemToCache(this.GetItemCache(false), item);
				}
				else
				{
					AddItemToCache(this.GetItemCache(true), item);
				}
			}
			else
			{
				AddItemToCache(this.GetItemCache(null), item);
			}
		}

		static void DeleteItemFromCache(NPItemCacheData cacheData, string strGUID)
		{
			lock (cacheData.m_Lock)
			{
				cacheData.m_Dict.Remove(strGUID);
			}
		}

		public void DeleteItem(IMItem item, bool bRunningSingleQuery)
		{
			this.DeleteItem(item.GUID, bRunningSingleQuery);
		}

		/// <summary>
		/// Outside a single query, the GUID is removed from both the geo and non-geo partitions,
		/// because the item may be in either. Removing an absent GUID does nothing.
		/// </summary>
		public void DeleteItem(string strGUID, bool bRunningSingleQuery)
		{
			if (!bRunningSingleQuery)
			{
				DeleteItemFromCache(this.GetItemCache(false), strGUID);
				DeleteItemFromCache(this.GetItemCache(true), strGUID);
			}
			else
			{
				DeleteItemFromCache(this.GetItemCache(null), strGUID);
			}
		}

        /// <summary>
        /// Merges spUpdate's properties into the cached item and reports how its location changed.
        /// </summary>
        void UpdateItem(IMItem spExistingItem, IMItem spUpdate, bool bUpdateItemComplete, ref NPDataLayer.EUpdateGeoLocation eGeoLocationUpdate, bool bRunningSingleQuery)
        {
            bool bExistingItemHasGeoProp = false;
            bool bUpdateHasGeoProp = false;
            bool bUpdateHasGeoValue = false;                 

            // Keys join namespace and name with a tab, so the same name in two namespaces stays
            // distinct. Keys still in the list after the update loop are properties the update did
            // not mention.
            List<string> arrExistingPropNames = new List<string>();
            foreach (MProperty prop in spExistingItem.Properties)
            {
                arrExistingPropNames.Add(prop.Namespace + "\t" + prop.Name);

                if (!bExistingItemHasGeoProp && "http://www.w3.org/2003/01/geo/wgs84_pos#" == prop.Namespace &&
                    (prop.Name == "lat" || prop.Name == "long" || prop.Name == "alt")
                )
                {
                    bExistingItemHasGeoProp = true;
                }
            }

            foreach (MProperty prop in spUpdate.Properties)
            {
                string strPropName = prop.Namespace + "\t" + prop.Name;
                if (arrExistingPropNames.Contains(strPropName))
                {
                    (spExistingItem.Properties)[prop.Name, prop.Namespace] = prop.Value;
                    arrExistingPropNames.Remove(strPropName);
                }
				else
				{
                    (spExistingItem.Properties).Add(prop.Value, prop.Name, prop.Namespace);
                }
                // Only the first lat, long or alt property in the update is examined, and its
                // value alone decides whether the update carries a location.
                if (!bUpdateHasGeoValue && "http://www.w3.org/2003/01/geo/wgs84_pos#" == prop.Namespace &&
                    (prop.Name == "lat" || prop.Name == "long" || prop.Name == "alt")
                )
                {
                    bUpdateHasGeoValue = prop.Value != null;
                    bUpdateHasGeoProp = true;
                } 
            }

            // For example, a cached item with lat and an update that gives lat a value yields
            // Updated. An update that sets lat to null, or a complete update with no geo
            // properties, yields Deleted. An update that adds lat to an item without one yields
            // Added.
            if (bExistingItemHasGeoProp && bUpdateHasGeoValue)
            {
                eGeoLocationUpdate = NPDataLayer.EUpdateGeoLocation.Updated;
            }
            else if (bExistingItemHasGeoProp && (bUpdateHasGeoProp || bUpdateItemComplete))
            {
                eGeoLocationUpdate = NPDataLayer.EUpdateGeoLocation.Deleted;
            }
            else if (bUpdateHasGeoValue)
            {
                eGeoLocationUpdate = NPDataLayer.EUpdateGeoLocation.Added;
            }
            else
            {
                eGeoLocationUpdate = NPDataLayer.EUpdateGeoLocation.None;
            }

            // A complete update stands for the whole item, so cached properties it did not mention
            // are removed.
            if (bUpdateItemComplete)
            {
                foreach (string strProp in arrExistingPropNames)
                {
                    string[] arrParts = strProp.Split('\t');
                    (spExistingItem.Properties).Remove(arrParts[1], arrParts[0]);
                }
            }
            // Deleting and re-adding files the item again by its new lat/long, which moves it
            // between the geo and non-geo partitions when its location appeared or vanished.
            DeleteItem(spExistingItem, bRunningSingleQuery);
            AddItem(spExistingItem, bRunningSingleQuery);
        }

        /// <summary>
        /// During a single query, looks only in the all partition; otherwise looks in geo, then
        /// non-geo. Returns the partition holding the GUID, or _COUNT if none does, and never
        /// creates a partition.
        /// </summary>
        public ENPQueryType CacheContains(string strItemGuid, bool bRunningSingleQuery)
        {
            if (bRunningSingleQuery)
            {
                NPItemCacheData cacheData = m_ItemCache[(int)ENPQueryType.AllItems];
                if (cacheData != null)
                {
					lock (cacheData.m_Lock)
					{
						if (cacheData.m_Dict.ContainsKey(strItemGuid))
						{
							return ENPQueryType.AllItems;
						}
					}
                }
            }
            else
            {
                NPItemCacheData cacheData = m_ItemCache[(int)ENPQueryType.GeoItems];
                if (cacheData != null)
                {
                    lock (cacheData.m_Lock)
                    {
                        if (cacheData.m_Dict.ContainsKey(strItemGuid))
                        {
                            return ENPQueryType.GeoItems;
                        }
                    }
                }
                cacheData = m_ItemCache[(int)ENPQueryType.NonGeoItems];
                if (cacheData != null)
                {
                    lock (cacheData.m_Lock)
                    {
                        if (cacheData.m_Dict.ContainsKey(strItemGuid))
                        {
                            return ENPQueryType.NonGeoItems;
                        }
                    }
                }
            }
            return ENPQueryType._COUNT;
        }

        public ENPQueryType CacheContains(MItem spItem, bool bRunningSingleQuery)
        {
            return CacheContains(spItem, false, bRunningSingleQuery);            
        }

        public ENPQueryType CacheContains(MItem spItem, bool bUpdateCachedItem, bool bRunningSingleQuery)
        {
            return CacheContains(spItem, bUpdateCachedItem, false, bRunningSingleQuery);
        }
            
        public ENPQueryType CacheContains(MItem spItem, bool bUpdateCachedItem, bool bItemComplete, bool bRunningSingleQuery)
        {
            NPDataLayer.EUpdateGeoLocation eGeoLocationUpdate = NPDataLayer.EUpdateGeoLocation.None;          
            return CacheContains(spItem, bUpdateCachedItem, bItemComplete, ref eGeoLocationUpdate, bRunningSingleQuery);
        }

        /// <summary>
        /// Checks non-geo, then geo, then all, and stops at the first partition holding the GUID.
        /// When bUpdateCachedItem is set, it merges spItem into the cached copy. eGeoLocationUpdate
        /// is written only when a merge happens.
        /// </summary>
        public ENPQueryType CacheContains(IMItem spItem, bool bUpdateCachedItem, bool bItemComplete, ref NPDataLayer.EUpdateGeoLocation eGeoLocationUpdate, bool bRunningSingleQuery)
        {
            string strItemGuid = spItem.GUID;
            ENPQueryType retVal = ENPQueryType._COUNT;
            NPItemCacheData cacheData;

            cacheData = m_ItemCache[GetIndex(false)];
            if (cacheData != null)
            {
				// The geo lock is taken before the non-geo one, the same order IsCached uses,
				// because UpdateItem may move the item into the geo partition.
				lock (GetItemCache(true).m_Lock)
				lock (cacheData.m_Lock)
				{
					if (cacheData.m_Dict.ContainsKey(strItemGuid))
					{
						retVal = ENPQueryType.NonGeoItems;
						if (bUpdateCachedItem)
						{
							UpdateItem(cacheData.m_Dict[strItemGuid], spItem, bItemComplete, ref eGeoLocationUpdate, bRunningSingleQuery);
						}
					}
				}
            }

			if (ENPQueryType._COUNT == retVal)
			{
				cacheData = m_ItemCache[GetIndex(true)];
				if (cacheData != null)
				{
					lock (cacheData.m_Lock)
					{
						if (cacheData.m_Dict.ContainsKey(strItemGuid))
						{
							retVal = ENPQueryType.GeoItems;
							if (bUpdateCachedItem)
							{
								UpdateItem(cacheData.m_Dict[strItemGuid], spItem, bItemComplete, ref eGeoLocationUpdate, bRunningSingleQuery);
							}
						}
					}
				}
			}

			if (ENPQueryType._COUNT == retVal)
			{
				cacheData = m_ItemCache[GetIndex(null)];
				if (cacheData != null)
				{
					// All three locks are held, in the same order as in IsCached, because
					// UpdateItem can touch the geo or non-geo partition as well as the all
					// partition.
					lock (GetItemCache(true).m_Lock)
					lock (GetItemCache(false).m_Lock)
					lock (cacheData.m_Lock)
					{
						if (cacheData.m_Dict.ContainsKey(strItemGuid))
						{
							retVal = ENPQueryType.AllItems;
							if (bUpdateCachedItem)
							{
								UpdateItem(cacheData.m_Dict[strItemGuid], spItem, bItemComplete, ref eGeoLocationUpdate, bRunningSingleQuery);
							}
						}
					}
				}
			}

            return retVal;
        }
    }
}
