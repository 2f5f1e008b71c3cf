#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media.Imaging;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Utilities;
using LBContentTypeLib;

#endregion

namespace Nokia.NokiaPhotos.Controllers
{
    using MPlatform = Nokia.MPlatform.MItems;
    using MPlatformEnum = Nokia.MPlatform.MItems.IMEnum;
    using MPlatformItem = Nokia.MPlatform.MItems.IMItem;
    #region Class NPRotationController

    /// <summary>
    /// Controller class for translating rotation request from UI to proper MPlatformItem related requests.
    /// </summary>
    public class NPRotationController
    {
        #region Data members

        /// <summary>
        /// Data Store 
        /// </summary>
        private IMDataStore dataStore;

        /// <summary>
        /// Content type factory to create MPlatform content types from items
        /// </summary>
        private ContentTypeFactoryHelper contentTypeFactory = new ContentTypeFactoryHelper(false);

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the NPRotationController class
        /// </summary>
        /// <param name="ds">Datastore</param>
        public NPRotationController(IMDataStore ds)
        {
            this.dataStore = ds;

            this.contentTypeFactory.SetConnInfo(NPUIGlobals.ConnectionInfo);
        }

        #endregion

        #region Functions

        #region Public Functions

        /// <summary>
        /// Rotates the given items in the DataStore.
        /// </summary>
        /// <param name="itemsToRotate">List of items to rotate</param>
        /// <param name="clockWise">Is rotation to be done clockwise?</param>
        /// <returns>Enumeration of errored items</returns>
        public MPlatform.IMEnum Rotate(List<string> itemsToRotate, bool clockWise)
        {
            // Array to store the items that can't be rotated.
            MPlatform.IMEnum errorItems = new MPlatform.MEnumClass();

            // Fetching the items from data store
            MPlatform.IMEnum readItems = MDataStoreUtils.PopulateItems(itemsToRotate, "Item", this.dataStore);
            if (readItems == null)
            {
                return errorItems;
            }

            MPlatform.IMEnum rotateWorker = new MPlatform.MEnumClass();
            // The active sub view is read once, before the loops; when it is a detail page, its
            // single content type is used for every item instead of one per item.
            PageDetailview pageDV = NPUIGlobals.CurrentView.GetActiveSubView() as PageDetailview;

            for (int i = 0; i < readItems.Count; ++i)
            {
                INPContentType ctRotate = pageDV != null ? pageDV.GetContentType() : this.contentTypeFactory.Create((MPlatformItem)readItems[i], true);
                // Only content types that implement ILBCTRotate and report a non-zero RotateType
                // are queued; the others are skipped silently and are not reported as errors.
                if (ctRotate is ILBCTRotate && ((ILBCTRotate)ctRotate).RotateType() != 0)
                {
                    ((MPlatformItem)readItems[i]).Changed = false; // See if this sheet can fix the issue with convert being triggered now.
                    rotateWorker.Add(readItems[i]);
                }
            }

            // Clockwise maps to -1 counter-clockwise step, and counter-clockwise maps to +1.
            int rotateStepsCCW = clockWise ? -1 : 1;
            for (int i = 0; i < rotateWorker.Count; ++i)
            {
                // The content type is created again for each queued item, the same way as in the
                // filtering loop, so the cast holds for every item that passed that filter.
                ILBCTRotate ctRotate = pageDV != null ? (ILBCTRotate)pageDV.GetContentType() : (ILBCTRotate)this.contentTypeFactory.Create((MPlatformItem)rotateWorker[i], true);
                int returnCode = RotateItem((MPlatformItem)rotateWorker[i], ctRotate, rotateStepsCCW);
                // A negative code means the rotation failed, and the item is reported. A zero or
                // positive code still needs a datastore update, and a failing update also reports
                // the item.
                if (returnCode < 0)
                {
                    errorItems.Add(rotateWorker[i]);
                }
                else
                {
                    // Update the datastore with the new values for width/height (and others)
                    try
                    {
                        this.dataStore.Update((MPlatformItem)rotateWorker[i]);
                    }
                    catch (Exception)
                    {
                        errorItems.Add(rotateWorker[i]);
                    }
                }
            }

            return errorItems;
        }

        /// <summary>
        /// Rotates the given items into copies in the temp folder.
        /// </summary>
        /// <param name="items">An observable collection containing the items to copy (NP layer items)</param>
        /// <param name="rotateDirection">rotation direction (1 or -1), so: cw or ccw</param>
        /// <returns>Returns a collection of items (MPlatform layer) that could not be rotated</returns>
        public MPlatform.IMEnum RotateToTempFolder(ObservableCollection<NPObject> items, int rotateDirection)
        {
            var rotates = new MPlatform.MEnumClass() as MPlatform.IMEnum;

            for (int i = 0; i < items.Count; ++i)
            {
                // The NP content type is tried first, and the generic factory is the fallback when
                // it returns null.
                INPContentType ctRotate = this.contentTypeFactory.CreateNPContentType(items[i].Item, false);
                if (ctRotate == null)
                {
                    ctRotate = this.contentTypeFactory.Create(items[i].Item, false);
                }

                if (ctRotate is ILBCTRotate && ((ILBCTRotate)ctRotate).RotateType() != 0)
                {
                    rotates.Add(items[i].Item);
                }
            }

            return RotateToTempFolderInternal(rotates, rotateDirection);
        }

        /// <summary>
        /// Rotates the given MPlatform items into copies in the temp folder.
        /// </summary>
        /// <remarks>
        /// This method is useful when the rotation items are gotten from a data store query and therefore are already MPlatform items.
        /// </remarks>
        /// <param name="items">There enumerator with the items (MPlatform layer items)</param>
        /// <param name="rotateDirection">rotation direction (1 or -1), so: cw or ccw</param>
        /// <returns>Returns a collection of items (MPlatform layer) that could not be rotated</returns>
        public MPlatform.IMEnum RotateToTempFolder(MPlatform.IMEnum items, int rotateDirection)
        {
            var rotates = new MPlatform.MEnumClass() as MPlatform.IMEnum;

            for (int i = 0; i < items.Count; ++i)
            {
                INPContentType ctRotate = this.contentTypeFactory.CreateNPContentType((MPlatformItem)items[i], false);
                if (ctRotate == null)
                {
                    ctRotate = this.contentTypeFactory.Create((MPlatformItem)items[i], false);
                }

                if (ctRotate is ILBCTRotate && ((ILBCTRotate)ctRotate).RotateType() != 0)
                {
                    rotates.Add(items[i]);
                }
            }

            return RotateToTempFolderInternal(rotates, rotateDirection);
        }

        /// <summary>
        /// Rotates items that have the give URL and returns the list of URL changes.
        /// </summary>
        /// <param name="urls">A List contianing the original url of items which are required to be rotated.</param>
        /// <param name="rotateDirection">rotation direction (1 or -1), so: cw or ccw</param>
        /// <returns>A dictionary with original and next url. Unmodified items are included with old url = new url.</returns>
        public Dictionary<string, string> RotateToTempFolder(List<string> urls, int rotateDirection)
        {
            // To hold the successfully rotated items
            Dictionary<string, string> rotatedItemList = new Dictionary<string, string>();

            string rotateUrlFilter = MDataStoreUtils.GetStringListForQuery(urls);
            // The quoted URI list comes from GetStringListForQuery and is wrapped into an IN
            // clause; an empty url list produces "IN ()".
            rotateUrlFilter = "Item.URI IN (" + rotateUrlFilter + ")";

            var rotateItemList = this.dataStore.Get("Item", rotateUrlFilter, "");
            if (rotateItemList != null && rotateItemList.Count > 0)
            {
                // MustRotate takes the target orientation as counter-clockwise steps, so the
                // requested direction is negated; for example, 1 becomes -1.
                int reverseRotateDirection = (-1) * rotateDirection;

                foreach (MPlatformItem item in rotateItemList)
                {
                    int iMustRotate = MustRotate(item, reverseRotateDirection);
                    string origUrl = MDataStoreUtils.GetStringPropertyWithCheck(item, "URI", "http://sw.nokia.com/MdE");
                    // Zero steps means the item already has the target orientation, so it maps to
                    // its own URL.
                    if (iMustRotate == 0)
                    {
                        // just add the item to the list
                        rotatedItemList.Add(origUrl, origUrl);
                    }
                    else
                    {
                        ILBCTRotate ctRotate = (ILBCTRotate)this.contentTypeFactory.Create(item, true);
                        int iResult = RotateItemToTempFolder(item, ctRotate, iMustRotate);
                        // RotateItemToTempFolder rewrites the item's URI to the temp copy, so it
                        // is read again after the call. On failure the original URL is kept, even
                        // if the URI property was already changed.
                        string newUrl = MDataStoreUtils.GetStringPropertyWithCheck(item, "URI", "http://sw.nokia.com/MdE");
                        // Dictionary.Add throws if the query returns two items with the same URI.
                        rotatedItemList.Add(origUrl, iResult >= 0 ? newUrl : origUrl);
                    }
                }
            }

            return rotatedItemList;
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Rotates the given MPlatform items into the temp folder when they need rotation.
        /// </summary>
        /// <param name="items">List of items</param>
        /// <param name="rotateDirection">rotation direction (1 or -1), so: cw or ccw</param>
        /// <returns>A collection of items (MPlatform layer), that have not been actually rotated</returns>
        private MPlatformEnum RotateToTempFolderInternal(MPlatformEnum items, int rotateDirection)
        {
            //Array to store the items that can't be rotated.
            MPlatform.IMEnum errorItems = new MPlatform.MEnumClass();

            // Negated for the same reason as in the URL overload: MustRotate expects a
            // counter-clockwise target.
            int reverseRotateDirection = (-1) * rotateDirection;

            for (int i = 0; i < items.Count; ++i)
            {
                int iMustRotate = MustRotate((MPlatformItem)items[i], reverseRotateDirection);
                // Items that need no rotation are neither copied nor reported as errors.
                if (iMustRotate != 0)
                {
                    ILBCTRotate ctRotate = (ILBCTRotate)this.contentTypeFactory.Create((MPlatformItem)items[i], true);
                    int returnCode = RotateItemToTempFolder((MPlatformItem)items[i], ctRotate, iMustRotate);
                    if (returnCode < 0)
                    {
                        errorItems.Add((MPlatformItem)items[i]);
                    }
                }
            }

            return errorItems;
        }

        /// <summary>
        /// Rotates an item
        /// </summary>
        /// <param name="item">MPlatform item to rotate</param>
        /// <param name="ctRotate">Item's content type</param>
        /// <param name="rotateStepsCCW">Rotation steps, counter-clockwise</param>
        /// <returns>Returns the amount of rotation done</returns>
        private int RotateItem(MPlatformItem item, ILBCTRotate ctRotate, int rotateStepsCCW)
        {
            // Get the effective rotation steps and to rotate.
            var resolvedRotationSteps = ResolveRotationSteps(item, rotateStepsCCW);
            // ResolveRotationSteps always normalises its result into 0..3, so in practice this
            // check does not trigger.
            if (resolvedRotationSteps < 0)
            {
                return -1;
            }

            // Set the width and height properties in the new orientation if the content type not capable of analysing image itself.
            if (ctRotate.RotateType() == 1)
            {
                // RotateType 1 means the pixels themselves are rotated. The orientation metadata
                // is then reset to upright instead of being accumulated.
                try
                {
                    ctRotate.Rotate(resolvedRotationSteps);
                }
                catch (Exception)
                {
                    return -1;
                }

                // When an item is rotated directly, its orientation in EXIF
                // header is destroyed, then we need to change its orientation
                // to normal here.
                MDataStoreUtils.ChangeIntPropertyIfNecessary(item, "Orientation", "http://sw.nokia.com/MdE", (int)ENPExifTiffOrientation.TopLeft);

                // Reset the AntiClockwiseRotationSteps as well
                MDataStoreUtils.ChangeIntPropertyIfNecessary(item, "AntiClockwiseRotationSteps", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos", 0);

                switch (resolvedRotationSteps)
                {
                    // Only when the new rotation is 90 or 270 degrees height and width properties have to be changed.
                    case 1:
                    // Odd quarter turns swap the dimensions. For example, 4000x3000 becomes
                    // 3000x4000 after one step; 0 and 2 steps leave them unchanged.
                    case 3:
                        int temp = MDataStoreUtils.GetIntProperty(item, "Width", "http://sw.nokia.com/MdE");
                        ((MPlatform.IMEnumProperty)item.Properties)["Width", "http://sw.nokia.com/MdE"] = 
                            MDataStoreUtils.GetIntProperty(item, "Height", "http://sw.nokia.com/MdE");
                        ((MPlatform.IMEnumProperty)item.Properties)["Height", "http://sw.nokia.com/MdE"] = temp;
                        break;

                    default:
                        break;
                }

                return resolvedRotationSteps;
            }

            // The returned value is defective if the content type is not capable to analyse itself.
            try
            {
                ctRotate.Rotate(resolvedRotationSteps);
            }
            catch (Exception)
            {
                return -1;
            }

            // For other rotate types, only metadata is changed: the EXIF orientation and the
            // stored step count both hold the absolute resolved steps.
            MDataStoreUtils.ChangeIntPropertyIfNecessary(
                item, 
                "Orientation", 
                "http://sw.nokia.com/MdE", 
                (int)NPImageUtilities.ConvertCCWStepsToExifTiffOrientation(resolvedRotationSteps));
            ((MPlatform.IMEnumProperty)item.Properties)["AntiClockwiseRotationSteps", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = resolvedRotationSteps;
            // The return value here is the requested delta, normalised to 0..3 (for example, -1
            // becomes 3), not the absolute resolved steps that RotateType 1 returns.
            while (rotateStepsCCW < 0) 
            { 
                rotateStepsCCW += 4; 
            }

            while (rotateStepsCCW > 3) 
            { 
                rotateStepsCCW -= 4; 
            }

            return rotateStepsCCW;
        }

        /// <summary>
        /// Resolves the rotation steps
        /// </summary>
        /// <param name="item">MPlatformItem</param>
        /// <param name="rotateStepsCCW">Rotation steps to rotate</param>
        /// <returns>Resolved rotation steps</returns>
        private int ResolveRotationSteps(MPlatformItem item, int rotateStepsCCW)
        {
            // Orientation takes priority over AntiClockwiseRotationSteps. The stored step count is
            // consulted only when Orientation is absent.
            int? rotationSteps = MDataStoreUtils.GetIntPropertyWithCheck(item, "Orientation", "http://sw.nokia.com/MdE");
            if (rotationSteps != null)
            {
                rotationSteps = NPImageUtilities.ConvertExifTiffOrientationToCCWSteps((ENPExifTiffOrientation)rotationSteps.Value);

                // Need to account for old/botched items that may have this property shipped
                // with a nul value in the datastore. Such rotation steps values tend to result in a "-1" which 
                // has to be accounted. It also has to be accounted when the property is returned as null because
                // of some unknown legacy code issues.
                // While using this preventive logic take care of the sequence in which we consider rotion steps resolving
                // i.e first "Orientation", then "AntiClockwiseRotationSteps"
                int iRotationSteps = rotationSteps == null ? 0 : rotationSteps.Value;
                // The current steps are inverted and the request is added. For example, current 1
                // and request -1 give (3 - 1) % 4 = 2. The % operator can yield negatives, which
                // the loops below fix.
                rotationSteps = ((4 - iRotationSteps) + rotateStepsCCW) % 4;
            }
            else
            {
                if (((MPlatform.IMEnumProperty)item.Properties).KeyExists("AntiClockwiseRotationSteps", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"))
                {
                    rotationSteps = MDataStoreUtils.GetIntProperty(item, "AntiClockwiseRotationSteps", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos");
                    // Here the stored steps are used as they are, without inversion, unlike the
                    // Orientation branch above.
                    rotationSteps += rotateStepsCCW;
                }
                else
                {
                    rotationSteps = rotateStepsCCW;
                }
            }

            // just in case the rotation is not between 0 and 3
            while (rotationSteps < 0)
            {
                rotationSteps += 4;
            }

            while (rotationSteps > 3)
            {
                rotationSteps -= 4;
            }

            return rotationSteps.Value;
        }

        /// <summary>
        /// Computes the amount of CCW rotation steps which are needed to rotate a given MPlatform item from the source to a target orientation.
        /// </summary>
        /// <param name="item">An MPlatform item.</param>
        /// <param name="rotateStepsCCW">The target orientation expressed in CCW steps.</param>
        /// <returns>The amount of CCW rotation steps which are needed to rotate the item to the target orientation.</returns>
        private int MustRotate(MPlatformItem item, int rotateStepsCCW)
        {
            int? rotationSteps = null;

            // we will rotate the item only if it is not yet rotated correctly
            if (rotateStepsCCW == 0)
            {
                rotationSteps = MDataStoreUtils.GetIntPropertyWithCheck(item, "Orientation", "http://sw.nokia.com/MdE");
                if (rotationSteps == null)
                {
                    rotationSteps = MDataStoreUtils.GetIntPropertyWithCheck(item, "AntiClockwiseRotationSteps", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos");
                    if (rotationSteps == null)
                    {
                        // An item with no orientation information at all is treated as already
                        // upright.
                        return 0;
                    }
                }
                else
                {
                    rotationSteps = NPImageUtilities.ConvertExifTiffOrientationToCCWSteps((ENPExifTiffOrientation)rotationSteps);
                }

                // Need to account for old/botched items that may have this property shipped
                // with a nul value in the datastore. Such rotation steps values tend to result in a "-1" which 
                // has to be accounted.
                // While using this preventive logic take care of the sequence in which we consider rotion steps resolving
                // i.e first "Orientation", then "AntiClockwiseRotationSteps"
                int iRotationSteps = rotationSteps == null ? 0 : rotationSteps.Value;
                // For example, current 1 gives (4 - 1) % 4 = 3, and current 0 gives 0.
                rotationSteps = (4 - iRotationSteps) % 4;
            }
            else
            {
                rotationSteps = ResolveRotationSteps(item, rotateStepsCCW);
            }

            return rotationSteps.Value;
        }

        /// <summary>
        /// Rotates the item to the temp folder
        /// </summary>
        /// <param name="item">MPlatform item.</param>
        /// <param name="ctRotate">Content type of the item.</param>
        /// <param name="rotateCCW">Numbers of CCW rotation steps.</param>
        /// <returns>Success or failure of the operation.</returns>
        private int RotateItemToTempFolder(MPlatformItem item, ILBCTRotate ctRotate, int rotateCCW)
        {
            string newUrl;
            // Set the width and height properties in the new orientation if the content type not capable of analysing image itself.
            if (ctRotate.RotateType() == 1)
            {
                try
                {
                    // The item's URI must be redirected before the copy, because the new path is
                    // read back from the item. Rotate then works on the copy, not on the original.
                    string oldUrl = ChangeItemPath(item, NPUIGlobals.TempPath);
                    newUrl = MDataStoreUtils.GetStringPropertyWithCheck(item, "URI", "http://sw.nokia.com/MdE");

                    File.Copy(oldUrl, newUrl);
                    ctRotate.Rotate(rotateCCW);
                    // The pixels are already rotated, so both EXIF and XMP orientation are forced
                    // to upright to avoid a second rotation by viewers. The TrySave result is
                    // ignored.
                    ChangeJpegExifOrientation(newUrl, (ushort)ENPExifTiffOrientation.TopLeft);
                }
                catch (Exception)
                {
                    return -1;
                }

                MDataStoreUtils.ChangeIntPropertyIfNecessary(item, "Orientation", "http://sw.nokia.com/MdE", (int)ENPExifTiffOrientation.TopLeft);

                // Reset the AntiClockwiseRotationSteps as well
                MDataStoreUtils.ChangeIntPropertyIfNecessary(item, "AntiClockwiseRotationSteps", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos", 0);

                // The rules for the dimension swap and the return value match RotateItem for
                // RotateType 1.
                int temp;
                switch (rotateCCW)
                {
                    // Only when the new rotation is 90 or 270 degrees height and width properties have to be changed.
                    case 1:
                    case 3:
                        temp = MDataStoreUtils.GetIntProperty(item, "Width", "http://sw.nokia.com/MdE");
                        ((MPlatform.IMEnumProperty)item.Properties)["Width", "http://sw.nokia.com/MdE"] = MDataStoreUtils.GetIntProperty(item, "Height", "http://sw.nokia.com/MdE");
                        ((MPlatform.IMEnumProperty)item.Properties)["Height", "http://sw.nokia.com/MdE"] = temp;
                        break;

                    default:
                        break;
                }

                return rotateCCW;
            }

            return -1;
        }

        /// <summary>
        /// Change URI of one MPlatform item.
        /// </summary>
        /// <param name="item">MPlatform item</param>
        /// <param name="newPath">The new path to new same file name.</param>
        /// <returns>The old URL.</returns>
        private string ChangeItemPath(MPlatformItem item, string newPath)
        {
            string oldUrl = MDataStoreUtils.GetStringPropertyWithCheck(item, "URI", "http://sw.nokia.com/MdE");

            // A null or empty URI leaves the item unchanged, and that same value is returned.
            if (oldUrl != null && oldUrl.Length > 0)
            {
                int iSuffix = 0;
                string newUrl;
                FileInfo info;
                // A numeric suffix is appended until a free name is found. For example, "a.jpg"
                // becomes "a_1.jpg", then "a_2.jpg". Only files that exist at the time of the
                // check are avoided.
                do
                {
                    string newFileName = Path.GetFileNameWithoutExtension(oldUrl);
                    if (iSuffix > 0)
                    {
                        newFileName += "_" + iSuffix.ToString();
                    }

                    string suffix = Path.GetExtension(oldUrl);
                    string fullFileName = newFileName + suffix;

                    newUrl = Path.Combine(newPath, fullFileName);
                    info = new FileInfo(newUrl);

                    iSuffix++;
                }
                while (info.Exists);
                MDataStoreUtils.ChangeStringPropertyIfNecessary(item, "URI", "http://sw.nokia.com/MdE", newUrl);
            }

            return oldUrl;
        }

        /// <summary>
        /// Change exif orientation of a JPEG file.
        /// </summary>
        /// <param name="uriToJpg">The uri to a jpeg file</param>
        /// <param name="newOrientation">The new orientation</param>
        /// <returns>
        /// Is successed to change orientation?
        /// </returns>
        private bool ChangeJpegExifOrientation(string uriToJpg, ushort newOrientation)
        {
            // The file is opened for read and write because the in-place metadata writer writes
            // through the decoder's stream; the stream is closed in the finally block on every
            // path.
            Stream jpegStream = new FileStream(uriToJpg, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                var decoder = new JpegBitmapDecoder(jpegStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                var bitmapFrame = decoder.Frames[0];
                var metaWriter = bitmapFrame.CreateInPlaceBitmapMetadataWriter();
                // Each tag is written only if it already exists. TrySave fails when the metadata
                // block has no room and leaves the file unchanged.
                if (metaWriter.ContainsQuery("/xmp/tiff:Orientation"))
                {
                    metaWriter.SetQuery("/xmp/tiff:Orientation", newOrientation);
                }

                if (metaWriter.ContainsQuery("/app1/ifd/{ushort=274}"))
                {
                    metaWriter.SetQuery("/app1/ifd/{ushort=274}", newOrientation);
                }

                var result = metaWriter.TrySave();

                return result;
            }
            finally
            {
                jpegStream.Close();
            }
        }
        #endregion Private functions

        #endregion
    }

    #endregion
}
