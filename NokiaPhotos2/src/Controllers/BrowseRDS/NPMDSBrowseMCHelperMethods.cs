/*
 * Supports browsing and transferring items for a device whose transfer type is MDS.
 * PrepareTransfer loads the device settings and picks the preferred drive. TranscodeItems runs
 * items through the transcoder, ChekcAndRemoveUnsupportedItems takes items of unaccepted types out
 * of the list, and MakeItemsFavoriteIfNecessary sets the Favorite flag on items already in a given
 * album and links those not yet linked. The transcoder behind Transcoder is created on first
 * access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;
using Nokia.PCFramework.UI.Windows;

namespace Nokia.NokiaPhotos.Controllers.BrowseRDS
{
	public class NPMDSBrowseMCHelperMethods : INPBrowseRDSHelperMethods
	{
		private NPSyncDevice _device;
		private NPTranscodingController _trController;

		public NPMDSBrowseMCHelperMethods(NPSyncDevice dev)
		{
			// Devices of any other transfer type are rejected at construction.
			if (dev.TransferType != ENPTransferType.MDS)
				throw new ArgumentException("parameter dev must be type of ENPTransferType.MDS");

			_device = dev;
		}

		public void PrepareTransfer()
		{
			_device.LoadDeviceSettings();

			// The first memory ID is the default; a match with PreferredMemID replaces it.
			var preferredDrive = _device.DeviceSettings.arMemoryIDs[0];
			foreach (string driveName in _device.DeviceSettings.arMemoryIDs)
			{
				if (driveName == _device.DeviceSettings.PreferredMemID)
				{
					preferredDrive = driveName;
					break;
				}
			}
			_device.PreferredDrive = preferredDrive;
		}

		public MEnum TranscodeItems(MEnum items)
		{
		    try
		    {
                items = (MEnum)_trController.TranscodeItemsIfNeccessary(items, _device.SyncTransferInfo.Configuration);
		    }
            catch (Exception ex)
            {
                // A low-disk-space failure, marked in the exception data, is reported to the user
                // in a message box, and the items are returned as they were passed in; any other
                // failure is rethrown.
                if (ex.Data.Contains(NPTranscodingController.LOWDISKSPACE))
                {
                    var uiFormat = NPResourceUtilities.GetUIString("IDS_NOT_ENOUGH_DISKSPACE_FOR_TRANCODING");
                    uiFormat = string.Format(uiFormat, ex.Data[NPTranscodingController.LOWDISKSPACE]);
                    NMessageBox.Show(NPUIGlobals.MainWindow, uiFormat);
                }
                else
                {
                    throw ex;
                }
            }

		    return items;
		}

		public INPTrancodeController Transcoder
		{
			get
			{
				// The controller is created and initialized on first access, then reused.
				if (_trController == null)
				{
					_trController = new NPTranscodingController();
					_trController.Init();
				}

				return _trController;
			}
		}

		public IMEnum ChekcAndRemoveUnsupportedItems(IMEnum items)
		{
			var unsupportedItems = new MEnumClass();

			string[] supportedTypes = this._device.OriginalAcceptedTypes;

			for (int ii = 0; ii < items.Count; ii++)
			{
				IMItem item = (IMItem)items[ii];
				
				if (!IsInSupportedList(item, supportedTypes) && !NPCTHelper.IsLink(item))
				{
					unsupportedItems.Add(item, item.GUID);
					// The index is stepped back after a removal so the loop next reads the item
					// that moved into this slot. Items for which NPCTHelper.IsLink returns true
					// stay in the list whatever their type.
					items.Remove(ii--);
				}
			}

			return unsupportedItems;
		}

		public bool HasUnsupportedItems(IMEnum items)
		{
			string[] supportedTypes = this._device.OriginalAcceptedTypes;

			for (int ii = 0; ii < items.Count; ii++)
			{
				IMItem item = (IMItem)items[ii];

				// Returns true at the first item the transcoder says must be transcoded for the
				// device's product code.
				bool mustTranscode = this.Transcoder.MustTranscode(_device.ProductCode, item);
				if (mustTranscode)
					return true;
			}

			return false;
		}

		public void MakeItemsFavoriteIfNecessary(MEnum items, string favoriteGUID)
		{
			// Quotes are stripped from the GUID so it stays inside the quoted query string, and
			// null counts as empty. The query keeps only the passed items that the album links to.
			string filter = "links from Album as favAlbum WHERE favAlbum.GUID = \"" + (favoriteGUID ?? "").Replace("\"", string.Empty) + "\" AND Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery(items);
			IMEnum albumItems = (_device.DataStore as IMDataStore).Get("Item", filter, "");
			if (albumItems != null && albumItems.Count > 0)
			{
				// Finds which of those items already have a link from the fixed GUID.
				filter = "Link.FromGUID = \"{11414624-bea4-48a8-b77a-a804b18736f3}\" AND Link.ToGUID IN " + MDataStoreUtils.GetGuidsForQuery(albumItems);
				IMEnum curAlbumLinks = MDataStoreUtils.DataStore.Get("Link", filter, "");

				Dictionary<string, bool> containedItems = new Dictionary<string, bool>();
				foreach (IMItem curLink in curAlbumLinks)
				{
					string toGUID = MDataStoreUtils.GetStringProperty(curLink, "ToGUID", "http://sw.nokia.com/MdE");
					// Dictionary.Add throws if two of those links have the same ToGUID.
					containedItems.Add(toGUID, false);
				}

				IMEnum updateItems = new MEnumClass();
				MEnum links = new MEnumClass();
				foreach (IMItem item in albumItems)
				{
					// Each update item carries only the GUID and the Favorite property.
					MItem enumItem = new MItemClass();
					enumItem.GUID = item.GUID;
					enumItem.Changed = false;
					enumItem.Properties["Favorite", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = true;
					updateItems.Add(enumItem);
					if (!containedItems.ContainsKey(item.GUID))
					{
						// create a link for the item to favorites
						links.Add(MDataStoreUtils.CreateLink("{11414624-bea4-48a8-b77a-a804b18736f3}", item.GUID));
					}
				}

				if (updateItems.Count > 0)
				{
					NPUIGlobals.ContentController.UpdateItems(updateItems, EMDataStoreUpdateFlags.EMDA_CMD_UPDATE_WITHMETADATA, MDataStoreUtils.DataStore);
				}

				if (links.Count > 0)
				{
					NPUIGlobals.ContentController.AddItems(links, (int)EMDataStoreAddFlags.EMDA_CMD_ADD_WITHMETADATA, MDataStoreUtils.DataStore);
				}
			}
		}

		public INPSyncDevice Device
		{
			get { return _device; }
		}

		/// <summary>
		/// Compares the item's ItemType to each accepted type as an exact, case-sensitive string
		/// match.
		/// </summary>
		bool IsInSupportedList(IMItem item, string[] supportedTypes)
		{
			string type = MDataStoreUtils.GetStringProperty(item, "ItemType", "http://sw.nokia.com/MdE");

			bool found = false;
			foreach (string supportedType in supportedTypes)
			{
				if(type == supportedType)
				{
					found = true;
					break;
				}
			}

			return found;
		}
	}
}
