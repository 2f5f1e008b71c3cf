using System;
using System.Collections.Generic;
using System.Text;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.PCFramework;

namespace Nokia.NokiaPhotos.ThumbnailConverter
{
   /// <summary>
   /// Static helpers that move thumbnails from the old store's item layout into the new thumbnail
   /// item layout, keyed by GUID plus height plus width.
   /// </summary>
   public class ThumbHelperMethods
   {
      /// <summary>
      /// Return false to cancel; callers treat false as the user pressing Cancel and stop the loop.
      /// </summary>
      public delegate bool ThumbConvertProgress( double done, double total );

      #region Property names
      private const string MThumbItemType = "Thumbnail";
      private const string MThumbPropertyNameSpace = "http://www.nokia.com/Me2e/ns/thumbnail";
      private const string MThumbProp_ItemGUID = "ItemGUID";
      private const string MThumbProp_LastModifiedDate = "LastModifiedDate";
      private const string MThumbProp_Width = "Width";
      private const string MThumbProp_Height = "Height";
      private const string MThumbProp_Data = "Data";
      private const string MThumbProp_Size = "Size";
      private const string MThumbProp_DataSize = "DataSize";
      private const string MThumbProp_Format = "Format";
      private const string MThumbProp_Source = "Source";
      private const string MThumbProp_CreationDate = "CreationDate";
      private const string MThumbProp_Draft = "Draft";

      private const string MainItemPropNameSpace = "http://www.nokia.com/nokiaphotos/ns/nokiaphotosthumbnail";
      private const string MainItemProp_ThumbnailHeaderType = "Thumbnail";
      private const string MainItemProp_ItemGUID = "GUID";
      private const string MainItemProp_Type = "Type";
      private const string MainItemProp_Data = "Data";
      private const string MainItemProp_Text = "Text";
      #endregion

      /// <summary>
      /// Get existing MThumbs from MPDataStore
      /// </summary>
      /// <param name="thumbDS">New MThumbnailProvider used for converting NP thumbnails</param>
      /// <param name="progressCallback">callback function used to show the progress</param>
      /// <returns>the Dictionary containing the key and the actual thumbs</returns>
      public static Dictionary<string, IMItem> GetExistingMThumbs(IMDataStore thumbDS, ThumbConvertProgress progressCallback)
      {
         int enumerationCounter = 0;

         // Create a dictionary to store the existing thumbnails so that we can easily check whether
         // a conversion need to performed against the same NP thumbnail or not
         Dictionary<string, IMItem> mthumbDictionary = new Dictionary<string, IMItem>();

         // Only the key fields and the date are requested, since the dictionary needs just enough
         // to build the GUID, height and width key.
         string query = string.Format("{0}.{1}, {2}.{3}, {4}.{5}, {6}.{7}",
                                       MThumbItemType, MThumbProp_ItemGUID,
                                       MThumbItemType, MThumbProp_LastModifiedDate,
                                       MThumbItemType, MThumbProp_Width,
                                       MThumbItemType, MThumbProp_Height);
         // Ascending date order means that when several thumbs share a key, the oldest one is
         // kept, because later duplicates are skipped.
         string order = string.Format("ORDER BY {0}.{1} ASC", MThumbItemType, MThumbProp_LastModifiedDate);
         IMEnum eMThumbs = thumbDS.Get(query, "", order);

         // With no items, progress is still reported as 1 of 1 so the progress display reaches
         // 100% instead of staying at zero.
         if (null != eMThumbs && eMThumbs.Count > 0)
         {
            foreach (IMItem thumb in eMThumbs)
            {
               // A fresh buffer is made each pass because the dictionary key is taken from
               // ToString on every use.
               StringBuilder localStringBuffer = new StringBuilder(60);
               CreateMThumbKey(thumb, localStringBuffer);

               enumerationCounter++;

               // Create the thumb dictionary if the key doesn't exist in mthumbDictionary
               if (!mthumbDictionary.ContainsKey(localStringBuffer.ToString()))
               {
                  // Only the first thumb seen for a key is stored; later ones with the same GUID,
                  // height and width are dropped.
                  mthumbDictionary.Add(localStringBuffer.ToString(), thumb);
               }

               // update the progress callback
               if (!progressCallback(enumerationCounter, eMThumbs.Count))
               {
                  // if user clicked "Cancel" button , break the loop
                  break;
               }
            }
         }
         else
         {
            // no items in the enum, indicate 100% progress
            progressCallback(1.0d, 1.0d);
         }

         // After a cancel this holds only the thumbs read so far, so callers can get a partial
         // dictionary.
         return mthumbDictionary;
      }

      /// <summary>
      /// Get the number of available nokiaphototsthumbnail
      /// </summary>
      /// <param name="thumbDS">the thumbnail provider</param>
      /// <returns>number of available thumbs</returns>
      public static int GetCountOfNPThumbs(IMDataStore thumbDS)
      {
         int count = 0;

         // Any failure in the query or the cast leaves the count at 0 rather than stopping the
         // conversion.
         try
         {
            string query = string.Format("COUNT({0}.{1})", MainItemProp_ThumbnailHeaderType, MainItemProp_ItemGUID);

            MEnum eMThumbs = thumbDS.Get(query, "", "");

            if (null != eMThumbs && eMThumbs.Count > 0)
            {
               IMEnumProperty item = (IMEnumProperty)eMThumbs[0];

               // cannot use Constants.MXXXX here since covnert library doesn't have dependency
               // to UILib.
               count = Convert.ToInt32(item[query, "http://sw.nokia.com/MdE"]);
            }
         }
         catch (System.Exception)
         {
            // just ignore this fails, it's not critical for the thumbnail coverter
         }

         return count;
      }

      /// <summary>
      /// Pages through old thumbs by GUID order; with a fixed order, LIMIT and OFFSET give separate
      /// batches, for example batchCount 100 and offset 200 give items 201 to 300. npMainDS is not
      /// read here.
      /// </summary>
      public static IMEnum GetNextNPThumbs(IMDataStore npMainDS, IMDataStore npThumbDS, int batchCount , int offset)
      {
         string order = string.Format("ORDER BY {0}.{1} ASC LIMIT {2} OFFSET {3}",
                                       MainItemProp_ThumbnailHeaderType, MainItemProp_ItemGUID,
                                       batchCount, offset);

         IMEnum eThumbs = npThumbDS.Get(MainItemProp_ThumbnailHeaderType, "", order);

         return eThumbs;
      }

      /// <summary>
      /// Get the thumbnail's timings and meta data from NP thumbnails and move the data into a new MPlatform thumbnail item.
      /// </summary>
      /// <param name="oldThumb">NokiaPhotos thumbnail to convert</param>
      /// <param name="appName">Name of the application stored as the thumbnail source</param>
      /// <returns>Thumbnail converted from NP to MP, or null if it could not be converted</returns>
      public static IMItem ConvertNPThumbToMThumb(IMItem oldThumb, string appName)
      {
         // A null or empty format means the type has no mapping, so null is returned and the thumb
         // is skipped.
         string dataFormat = NPThumbTypeToMThumbFormat(oldThumb);

         MItem newThumb = null;

         if (dataFormat != null && dataFormat.Length > 0)
         {
            // Read data
            byte[] convertedData = GetNPData(oldThumb);
            // Missing or empty data also gives null, which means a Fast thumb gets data but no
            // format and is never converted.
            if ((null != convertedData) && (convertedData.Length > 0))
            {
               newThumb = new MItem();
               newThumb.Properties[MThumbProp_Data, MThumbPropertyNameSpace] = convertedData;
               newThumb.Properties[MThumbProp_ItemGUID, MThumbPropertyNameSpace] = oldThumb.Properties[MThumbProp_ItemGUID, MainItemPropNameSpace];
               newThumb.Properties[MThumbProp_Height, MThumbPropertyNameSpace] = oldThumb.Properties[MThumbProp_Height, MainItemPropNameSpace];
               newThumb.Properties[MThumbProp_Width, MThumbPropertyNameSpace] = oldThumb.Properties[MThumbProp_Width, MainItemPropNameSpace];
               // The old DataSize value becomes the new Size value.
               newThumb.Properties[MThumbProp_Size, MThumbPropertyNameSpace] = oldThumb.Properties[MThumbProp_DataSize, MainItemPropNameSpace];
               newThumb.Properties[MThumbProp_Format, MThumbPropertyNameSpace] = dataFormat;
               newThumb.Properties[MThumbProp_Source, MThumbPropertyNameSpace] = appName;
               // The old creation date becomes the new LastModifiedDate, which is the field
               // GetExistingMThumbs orders by.
               newThumb.Properties[MThumbProp_LastModifiedDate, MThumbPropertyNameSpace] = oldThumb.Properties[MThumbProp_CreationDate, MainItemPropNameSpace];
               // need to set the draft to false, migration in MdE had a bug which set some draft thumbs to be saved into the store
               newThumb.Properties[MThumbProp_Draft, MThumbPropertyNameSpace] = false;
            }
         }

         return newThumb;
      }

      /// <summary>
      /// The key must match CreateMThumbKey: GUID, then height, then width with no separator, so
      /// GUID "g", height 96 and width 128 give "g96128".
      /// </summary>
      public static void CreateNPThumbKey(IMItem oldThumb, StringBuilder key)
      {
         // A null buffer is left alone; an existing buffer is cleared so it can be reused across
         // items.
         if (key != null)
         {
            if (key.Length > 0)
               key.Remove(0, key.Length);

            key.Append((string)oldThumb.Properties[MThumbProp_ItemGUID, MainItemPropNameSpace]);
            key.Append(Convert.ToInt32(oldThumb.Properties[MThumbProp_Height, MainItemPropNameSpace]));
            key.Append(Convert.ToInt32(oldThumb.Properties[MThumbProp_Width, MainItemPropNameSpace]));
         }
      }

      /// <summary>
      /// Same layout as CreateNPThumbKey but read from the new namespace, so a converted thumb
      /// gives the same key as its source.
      /// </summary>
      public static void CreateMThumbKey(IMItem thumb, StringBuilder key)
      {
         if (key != null)
         {
            if (key.Length > 0)
               key.Remove(0, key.Length);

            key.Append((string)thumb.Properties[MThumbProp_ItemGUID, MThumbPropertyNameSpace]);
            key.Append(Convert.ToInt32(thumb.Properties[MThumbProp_Height, MThumbPropertyNameSpace]));
            key.Append(Convert.ToInt32(thumb.Properties[MThumbProp_Width, MThumbPropertyNameSpace]));
         }
      }

      #region Private Utility Functions
      #region Metadata handlers

      /// <summary>
      /// A missing Type property counts as INVALID, which maps to null.
      /// </summary>
      private static string NPThumbTypeToMThumbFormat( IMItem oldThumb )
      {
         ENPThumbnailType ThumbType = ENPThumbnailType.INVALID;

         if (oldThumb.Properties.KeyExists(MainItemProp_Type, MainItemPropNameSpace))
         {
            ThumbType = (ENPThumbnailType)Convert.ToInt32(oldThumb.Properties[MainItemProp_Type, MainItemPropNameSpace] );
         }

         switch (ThumbType)
         {
            case ENPThumbnailType.ImageJPEG:
               return "image/jpeg";
            case ENPThumbnailType.Text:
               return "text/plain";
            case ENPThumbnailType.Custom:
               return "application/vnd.nokia.lifeblog.blogpost";
            case ENPThumbnailType.INVALID:
            case ENPThumbnailType.Failed:
            case ENPThumbnailType.Missing:
            case ENPThumbnailType.Fast:
            default:
               return null;
         }
      }      
      #endregion

      #region Data Handlers

      /// <summary>
      /// Text thumbs are stored as UTF-16 bytes; an empty or null text gives no data.
      /// </summary>
      private static byte[] GetNPData(IMItem oldThumb)
      {
         ENPThumbnailType ThumbType = ENPThumbnailType.INVALID;

         if (oldThumb.Properties.KeyExists(MainItemProp_Type, MainItemPropNameSpace))
         {
            ThumbType = (ENPThumbnailType)Convert.ToInt32(oldThumb.Properties[MainItemProp_Type, MainItemPropNameSpace]);
         }

         switch (ThumbType)
         {
            case ENPThumbnailType.ImageJPEG:
            case ENPThumbnailType.Custom:
            case ENPThumbnailType.Fast:   // Draft thumbnails are RLE encoded JPEG thumbnails so they just read them as data
               return (byte[])oldThumb.Properties[MainItemProp_Data, MainItemPropNameSpace];
            case ENPThumbnailType.Text:
               string text = (string)oldThumb.Properties[MainItemProp_Text, MainItemPropNameSpace];
               if (null != text && text.Length > 0)
               {
                  return Encoding.Unicode.GetBytes(text);
               }
               break;
            case ENPThumbnailType.INVALID:
            default:
               break;
         }

         return null;
      }
      #endregion

      /// <summary>
      /// Builds a comma-separated list of quoted GUIDs, for example "a","b". Null entries are
      /// skipped.
      /// </summary>
      private static Object GetMainDSGuidsForItemTypeQuery(IMDataStore npMainDS, IMEnum eThumbs)
      {
         StringBuilder strbFindError = new StringBuilder();

         int thumbCount = eThumbs.Count;

         for (int thumbIdx = 0; thumbIdx < thumbCount; thumbIdx++)
         {
            IMItem thumb = (IMItem)eThumbs[thumbIdx];

            if (null != thumb)
            {
               strbFindError.Append("\"");
               strbFindError.Append((string)thumb.Properties[MThumbProp_ItemGUID, MainItemPropNameSpace]);
               strbFindError.Append("\"");

               // add a comma if we are not in the last element
               if (thumbIdx != (thumbCount - 1))
                  strbFindError.Append(",");
            }
         }

         return strbFindError.ToString();
      }

      #endregion

   }
}
