/*
 * Duplicates one stored media item in the data store. It loads the item with all its properties
 * and clones it under a fresh GUID. If the item's missing-file flag says the file is present, it
 * also copies the backing file to a unique name. The original's album memberships and outgoing
 * links are then recreated for the copy, and extended links also get their target item cloned.
 * Every new item and link goes into one enumeration, which a single Add call writes at the end;
 * the constructor's GUID selects the source item.
 */
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.ClassLibrary;
using System.IO;
using System;
using System.Runtime.InteropServices;
using MDataStore = Nokia.MPlatform.MDataStore;

namespace Nokia.NokiaPhotos.Controllers{
public class NPDuplicationController
{
    private const string DatastoreNamespace = "http://www.nokia.com/Me2e/ns/datastore";
    private const string MdeNamespace = "http://sw.nokia.com/MdE";

    private string _guid;
    public NPDuplicationController(string guid)
   {
       _guid = guid;
   }
    public void Duplicate()
    {
        IMItem copyMedia = NPUIGlobals.ContentController.Populate(_guid, ItemTypeConstants.ITEM, ENPDataStorePopulateFlags.NPCDSPF_PopulateAll, MDataStoreUtils.DataStore);
        IMItem duplicateItem = (MItem)copyMedia.Clone(Type.Missing);
        // A fresh GUID keeps the clone from clashing with the source item when the batch is added.
        duplicateItem.GUID = MDataStoreUtils.NewGUID();

        bool fileMissing;
        string originalFileName;
        bool originalFileExists;
        string duplicateFileName;
        // File handling runs only when the missing-file key is present; otherwise the duplicate
        // keeps whatever URI the clone carries, and no file is copied.
        if
(((IMEnumProperty)copyMedia.Properties).KeyExists(NPPropertyNames
.PR_MD_FILEMISSING, DatastoreNamespace))
        {
            fileMissing = System.Convert.ToBoolean((((IMEnumProperty)copyMedia.Properties)[NPPropertyNames
.PR_MD_FILEMISSING, DatastoreNamespace]));
            if (!fileMissing)
            {
                originalFileName = System.Convert.ToString((((IMEnumProperty)copyMedia.Properties)[NPPropertyNames.PR_MD_URI, MdeNamespace]));
                if (originalFileName != null)
                {
                    originalFileExists = File.Exists(originalFileName);

                    if (originalFileExists)
                    {
                        // The duplicate's URI is set to the new unique name so the two items never
                        // share one file.
                        duplicateFileName = FileUtilities.MakeFilenameUnique (originalFileName);
                        ((IMEnumProperty)duplicateItem.Properties)[NPPropertyNames.PR_MD_URI, MdeNamespace] = duplicateFileName;
                        File.Copy(originalFileName, duplicateFileName);
                    }
                    else
                    {
                        ((IMEnumProperty)copyMedia.Properties)[NPPropertyNames.PR_MD_FILEMISSING, DatastoreNamespace] = true;
                        copyMedia.Changed = true;
                        MDataStoreUtils.DataStore.Update(copyMedia, 0);
                        ((IMEnumProperty)duplicateItem.Properties)[NPPropertyNames.PR_MD_FILEMISSING, DatastoreNamespace] = true;
                    }
                }
            }
        }

        IMEnum changesToSave = new MEnumClass();
        changesToSave.Add(duplicateItem);

        //clone albums lists now		
        IMEnum parentsOriginal = new MEnumClass();
        parentsOriginal.Add(copyMedia);

        // This returns the album links whose target is the original; each one's FROMGUID names the
        // album that holds it.
        IMEnum albums = MDataStoreUtils.GetAlbumLinks(parentsOriginal, null);

        foreach (IMItem item in albums)
        {
            string albumGuid = (string)((IMEnumProperty)item.Properties)[NPPropertyNames.PR_MD_FROMGUID, MdeNamespace];

            changesToSave.Add(MDataStoreUtils.AddItemToAlbum(duplicateItem.GUID, albumGuid));
        }

        // This finds every link whose source is the original, so each one can be recreated with
        // the duplicate as its source.
        string query = "Link.FromGUID=\"" + copyMedia.GUID + "\"";
        IMEnum links = MDataStoreUtils.DataStore.Get(ItemTypeConstants.LINK, query, "");

        foreach (IMItem item in links)
        {
            // Extended links own their target item, so the target is cloned under a new GUID
            // rather than shared between the original and the copy.
            if (MDataStoreUtils.GetIntProperty(item, NPPropertyNames.PR_MD_LINKTYPE, MdeNamespace) == (int)MDSConstants.ENPDatastoreLinkTypes.NPCDSLTExtended)
            {
                IMItem addedItem = NPUIGlobals.ContentController.Populate((string)((IMEnumProperty)item.Properties)[NPPropertyNames.PR_MD_TOGUID, MdeNamespace], ItemTypeConstants.ITEM, ENPDataStorePopulateFlags.NPCDSPF_PopulateAll, MDataStoreUtils.DataStore);

                IMItem newMediaFaces = (IMItem)addedItem.Clone(Type.Missing);
                newMediaFaces.GUID = MDataStoreUtils.NewGUID();
                changesToSave.Add(newMediaFaces);

                IMItem newlink = MDataStoreUtils.CreateLink(duplicateItem.GUID, newMediaFaces.GUID, (string)((IMEnumProperty)item.Properties)[NPPropertyNames.PR_MD_RELATION, MdeNamespace], MDSConstants.ENPDatastoreLinkTypes.NPCDSLTExtended);
                newlink.GUID = MDataStoreUtils.NewGUID();
                changesToSave.Add(newlink);
            }
            else
            {
                // Other links point the duplicate at the same target, keeping the original
                // relation.
                IMItem newlink = MDataStoreUtils.CreateLink(duplicateItem.GUID, (string)((IMEnumProperty)item.Properties)[NPPropertyNames
.PR_MD_TOGUID, MdeNamespace], (string)((IMEnumProperty)item.Properties)[NPPropertyNames
.PR_MD_RELATION, MdeNamespace]);
                newlink.GUID = MDataStoreUtils.NewGUID();
                changesToSave.Add(newlink);
            }
        }

        try
        {
            // Nothing in changesToSave reaches the store before this call. If an earlier step
            // throws, only the copied file or the missing-flag update on the original remains.
            MDataStoreUtils.DataStore.Add(changesToSave, 0);
        }
        catch (COMException exception)
        {
            throw exception;
        }
    }
}
}
