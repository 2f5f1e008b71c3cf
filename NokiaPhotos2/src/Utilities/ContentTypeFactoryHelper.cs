using System;
using System.Collections.Generic;
using LBContentTypeLib;
using LBContentTypeUILib;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.ContentTypes;
using NPCOMUtilityObjectsLib;

namespace Nokia.NokiaPhotos.Utilities
{
    /// <summary>
    /// Creates the content type of an item from its MIME type (MdE ItemType): the installed content
    /// type whose class is registered for that MIME type (NPCTHelper, from HKLM
    /// &lt;RegistryKey&gt;\ContentTypes). Create gives the legacy-store content type (LBContentTypeUILib),
    /// CreateNPContentType the program's own one (ContentTypes/NPCT*). With setItem the item is given
    /// to the content type; the connection info always is.
    /// </summary>
    public class ContentTypeFactoryHelper
    {
        private const string NS_MdE = "http://sw.nokia.com/MdE";

        private static readonly Type[] ContentTypeClasses =
        {
            typeof(LBCTImageClass), typeof(LBCTVideoClass), typeof(LBCTAudioClass), typeof(LBCTNoteClass),
            typeof(LBCTSMSClass), typeof(LBCTMMSClass), typeof(LBCTBlogPostClass)
        };

        private readonly bool _cacheForCapability;
        private readonly Dictionary<string, INPContentType> _capabilityCache = new Dictionary<string, INPContentType>();
        private INPConnectionInfo _connInfo;

        /// <param name="cacheForCapability">CreateForCapability reuses one content type per MIME type.</param>
        public ContentTypeFactoryHelper(bool cacheForCapability)
        {
            _cacheForCapability = cacheForCapability;
        }

        public void SetConnInfo(INPConnectionInfo connInfo)
        {
            _connInfo = connInfo;
        }

        public INPConnectionInfo GetConnInfo()
        {
            return _connInfo;
        }

        /// <summary>
        /// Null when no installed content type handles the item's MIME type.
        /// </summary>
        public INPContentType Create(IMItem item, bool setItem)
        {
            Type ctClass = ContentTypeClassOf(GetItemType(item));
            if (ctClass == null)
            {
                return null;
            }
            return Prepare((INPContentType)Activator.CreateInstance(ctClass), item, setItem);
        }

        /// <summary>
        /// A content type to ask capabilities of.
        /// </summary>
        public INPContentType CreateForCapability(IMItem item, bool setItem)
        {
            string itemType = GetItemType(item);
            INPContentType ct;
            if (_cacheForCapability && itemType != null && _capabilityCache.TryGetValue(itemType, out ct))
            {
                return Prepare(ct, item, setItem);
            }
            ct = Create(item, setItem);
            if (_cacheForCapability && itemType != null && ct != null)
            {
                _capabilityCache[itemType] = ct;
            }
            return ct;
        }

        /// <summary>
        /// The program's own content type of the item, or null when it has none for its kind.
        /// </summary>
        public INPContentType CreateNPContentType(IMItem item, bool setItem)
        {
            string itemType = GetItemType(item);
            Type ctType = itemType != null ? NPContentTypeOf(itemType) : null;
            if (ctType == null)
            {
                return null;
            }
            INPContentType ct = (INPContentType)Activator.CreateInstance(ctType);
            ct.ResourceLoader = NPUIGlobals.ResourceLoader;
            return Prepare(ct, item, setItem);
        }

        /// <summary>
        /// The program's content type class for items of a MIME type, or null.
        /// </summary>
        public static Type NPContentTypeOf(string itemType)
        {
            Type ctClass = ContentTypeClassOf(itemType);
            if (ctClass == typeof(LBCTImageClass)) return typeof(NPCTImage);
            if (ctClass == typeof(LBCTVideoClass)) return typeof(NPCTVideo);
            if (ctClass == typeof(LBCTAudioClass)) return typeof(NPCTAudio);
            if (ctClass == typeof(LBCTNoteClass)) return typeof(NPCTNote);
            if (ctClass == typeof(LBCTSMSClass)) return typeof(NPCTSMS);
            if (ctClass == typeof(LBCTBlogPostClass)) return typeof(NPCTBlogpost);
            return null;
        }

        /// <summary>
        /// The legacy-store content type class registered for the MIME type, or null.
        /// </summary>
        private static Type ContentTypeClassOf(string itemType)
        {
            NPCTHelper helper = NPCTHelper.Instance;
            if (itemType == null || helper == null)
            {
                return null;
            }
            foreach (Type ctClass in ContentTypeClasses)
            {
                foreach (string mimeType in helper.GetMimeTypes(ctClass.GUID.ToString()))
                {
                    if (string.Equals(mimeType, itemType, StringComparison.OrdinalIgnoreCase))
                    {
                        return ctClass;
                    }
                }
            }
            return null;
        }

        private INPContentType Prepare(INPContentType ct, IMItem item, bool setItem)
        {
            ct.ConnectionInfo = _connInfo;
            if (setItem)
            {
                ct.MItem = item;
            }
            return ct;
        }

        private static string GetItemType(IMItem item)
        {
            return item != null && item.Properties.KeyExists("ItemType", NS_MdE) ? item.Properties["ItemType", NS_MdE] as string : null;
        }
    }
}
