/*
 * Answers whether a selection of items supports a capability, either for at least one item
 * (Supports) or for every item (AllSelectedSupports). The item types of the selected GUIDs are
 * loaded from the current view's datastore when first needed, then reused by both checks. Results
 * are cached per selection: parallel lists of capability and answer for the any-item check, and a
 * computed set of common capabilities for the all-items check. SetSelectedGuids clears these
 * caches and must be called whenever the selection changes.
 */
using System.Collections.Generic;
using LBContentTypeLib;
using Nokia.NokiaPhotos.Data;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPSyncLib;

namespace Nokia.NokiaPhotos
{
    public class NPCollectionCapability
    {
        private ContentTypeFactoryHelper contentTypeFactory = new ContentTypeFactoryHelper(true);
        private List<string> collectionGuids = new List<string>();
        private List<IMItem> selectedTypes = new List<IMItem>();
        /// <summary>
        /// Parallel to capabilitySupported: the cached answer for unionCapabilites[i] is
        /// capabilitySupported[i].
        /// </summary>
        private List<int> unionCapabilites = new List<int>();
        private List<int> intersectionCapabilites = new List<int>();
        /// <summary>
        /// Guards intersectionCapabilites, which is null until AllSelectedSupports computes it;
        /// ClearSelection sets it back to null under the same lock, while the other fields are
        /// cleared without locking.
        /// </summary>
        private object intersectionCapabilitesLock = new object();
        private List<bool> capabilitySupported = new List<bool>();

        public NPCollectionCapability()
        {
            // The factory gets the global connection info only if it has none yet.
            if (contentTypeFactory.GetConnInfo() == null)
            {
                contentTypeFactory.SetConnInfo(NPUIGlobals.ConnectionInfo);
            }
        }

        private void ClearSelection()
        {
            unionCapabilites.Clear();
            lock (intersectionCapabilitesLock)
            {
                intersectionCapabilites = null;
            }
            capabilitySupported.Clear();
            selectedTypes.Clear();
        }

        public void SetSelectedGuids(List<string> guids)
        {
            ClearSelection();
            // Clearing comes first, so answers cached for the previous selection are never
            // returned for this one.
            collectionGuids = guids;
        }

        public bool Supports(int capability)
        {
            bool supported = false;
            // Cached answers return without a datastore call; a null or empty selection answers
            // false and is not cached.
            if(ArrayFindIndex(unionCapabilites, capability) >= 0)
            {
                supported = capabilitySupported[ArrayFindIndex(unionCapabilites, capability)];
            }
            else if (collectionGuids == null || collectionGuids.Count == 0)
            {
                supported = false;
            }
            else
            {
                if (selectedTypes.Count == 0)
                {
                    IMEnum typesEnum = MDataStoreUtils.PopulateItems(collectionGuids,
                                                                    "Item.ItemType",
                                                                    NPUIGlobals.CurrentView.GetDS());

                    if (typesEnum != null)
                    {
                        selectedTypes.Capacity = typesEnum.Count;
                        foreach (IMItem item in typesEnum)
                        {
                            selectedTypes.Add(item);
                        }
                    }
                }

                // Stops at the first type that supports the capability, so a mixed selection
                // answers true if any one of its types does.
                for (int i = 0; i < selectedTypes.Count; ++i)
                {
                    if(TypeSupports(selectedTypes[i], capability))
                    {
                        supported = true;
                        break;
                    }
                }
                // False answers are cached too, so a repeated query for an unsupported capability
                // costs only the list lookup.
                unionCapabilites.Add(capability);
                capabilitySupported.Add(supported);
            }
            return supported;
        }

        private static int ArrayFindIndex(List<int> ar, int capability)
        {
            for (int i = 0; i < ar.Count; i++)
            {
                if (ar[i] == capability)
                {
                    return i;
                }
            }
            return -1;
        }

        private bool TypeSupports(IMItem type, int capability)
        {
            // A type for which the factory gives no content type is treated as supporting nothing.
            INPContentType contentType = contentTypeFactory.CreateForCapability(type, true);
            if (null == contentType)
                return false;
            return contentType.QueryCapability(capability);
        }

        public bool AllSelectedSupports(int capability)
        {
            // An empty selection answers false without building the intersection.
            if (this.collectionGuids.Count == 0)
            {
                return false;
            }

            lock (this.intersectionCapabilitesLock)
            {
                if (null == this.intersectionCapabilites)
                {
                    // Starts from every known capability and removes each one that a checked type
                    // lacks, leaving only capabilities common to all mapped types.
                    this.intersectionCapabilites = new List<int>(NPCTHelper.Instance.Capabilities);

                    if (this.selectedTypes.Count == 0)
                    {
                        this.GetSelectedTypes();
                    }

                    List<string> mimeList = new List<string>();
                    int i = selectedTypes.Count;
                    // Walks the types from the end and stops once no capability is left, since
                    // further types can't change an empty intersection.
                    while (this.intersectionCapabilites.Count > 0 && i > 0)
                    {
                        --i;

                        string mimeType = MDataStoreUtils.GetStringProperty(selectedTypes[i], NPConstants.PropName_ItemType, NPConstants.NS_MdE);
                        // Items whose MIME type has no schema mapping are skipped and don't narrow
                        // the result.
                        if (NPCTHelper.Instance.MimeTypeToSchemaType.Contains(mimeType))
                        {
                            string typename = NPCTHelper.Instance.MimeTypeToSchemaType[mimeType];
                            // Each schema type is checked once.
                            if (!mimeList.Contains(typename))
                            {
                                mimeList.Add(typename);
                                foreach (int cap in NPCTHelper.Instance.Capabilities)
                                {
                                    if (!this.TypeSupports(selectedTypes[i], cap))
                                    {
                                        if (this.intersectionCapabilites.Contains(cap))
                                            this.intersectionCapabilites.Remove(cap);
                                    }
                                }
                            }
                        }
                    }
                }

                // Later calls for the same selection only test membership in the cached set.
                return this.intersectionCapabilites.Contains(capability);
            }
        }

        private void GetSelectedTypes()
        {
            // Fills selectedTypes the same way as the inline loading in Supports, so both checks
            // share one list of types.
            IMEnum typesEnum = MDataStoreUtils.PopulateItems(this.collectionGuids,
                                                            "Item.ItemType",
                                                            NPUIGlobals.CurrentView.GetDS());

            if (typesEnum != null)
            {
                selectedTypes.Capacity = typesEnum.Count;
                for (int i = 0; i < typesEnum.Count; ++i)
                {
                    selectedTypes.Add(typesEnum[i] as IMItem);
                }
            }
        }

    }

}
