// Stand-in for the LBContentTypeLib COM server (the content type plug-ins of the legacy store):
// the factory lists the installed content types and gives, per MIME type, a content type object
// whose Keywords are the search keywords of an item (its title and file name words, and the
// titles of its tags, location tags and albums), typed as NPSearchLib's ENPKeywordType.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using NPCOMUtilityObjectsLib;

namespace LBContentTypeLib
{
    /// <summary>
    /// The factory reads the installed content types from the local machine registry the first time
    /// they are needed. It uses the registry key of ConnectionInfo when that is an
    /// INPConnectionInfo with a non-empty RegistryKey, and the default key otherwise. The list is
    /// then cached, so a later change of ConnectionInfo has no effect. A content type whose key is
    /// missing is left out, and each non-empty value of its key is one MIME type.
    /// CreateBasedOnMimeType returns a KeywordContentType that keeps the factory, so Keywords reads
    /// the factory's DataStore at the time it is called. Keywords splits the title and file name
    /// into lowercase words, each added as a SearchKeyword item with its type, and finds tags and
    /// albums by querying the links first and then the items whose GUIDs the links name. Most of
    /// the other members of that content type return null, false or 0.
    /// </summary>
    public interface ILBContentTypeInfo
    {
        string DisplayName { get; }
        int ObjectCount { get; }
        object SupportedMimeTypes { get; }
    }

    public interface INPContentType
    {
        object ConnectionInfo { set; }
        string DescriptiveName { get; }
        int DisplayMode { get; set; }
        object MItem { get; set; }
        object Keywords { get; }
        object Resource { get; }
        object ResourceLoader { set; }
        object Thumbnail { set; }
        string TypeName { get; }
        bool QueryCapability(int cap);
        void ForceUnload();
        object ImportableExtensions(object varSupportedExtensions);
        object PopulateMetaData(int nFlags);
        int ValidateObject(bool bRepopulate);
    }

    public interface INPCTFactory
    {
        object ConnectionInfo { get; set; }
        IMDataStore DataStore { get; set; }
        object Information { get; }
        INPContentType CreateBasedOnMimeType(string mimeType);
    }

    public class NPCTFactoryClass : INPCTFactory
    {
        private const string DefaultRegistryKey = @"Software\Nokia\NokiaPhotos";

        // The installed content types (HKLM <RegistryKey>\ContentTypes\{CLSID}, values = MIME types),
        // their display names (the texts of the main window's show/hide boxes, which the item
        // count dialog matches) and the keyword type of their own content.
        private static readonly object[][] ContentTypes = new object[][]
        {
            new object[] { "{C1B6DBC4-C3C6-446b-A8D4-1A88E5B8645D}", "Images", 9 },
            new object[] { "{7F088518-940D-4314-AFAF-11FAAA992FC2}", "Videos", 10 },
            new object[] { "{26EA8756-7D2B-43e3-8813-3A7017EC7F83}", "Text notes", 0 },
            new object[] { "{5656A651-62A2-400f-928D-7A0D00C94C05}", "Multimedia messages", 12 },
            new object[] { "{64641BCA-D9A8-4f0f-8567-BB128D91DE66}", "Text messages", 12 },
            new object[] { "{72F550A3-E8F3-4209-A84C-FC5E3E3DA178}", "Blog posts", 13 },
            new object[] { "{99DD40BF-5F4C-4598-B503-F475835949CD}", "Audio", 11 },
        };

        private List<ContentTypeInfo> _infos;

        public object ConnectionInfo { get; set; }
        public IMDataStore DataStore { get; set; }

        public object Information
        {
            get
            {
                MEnumClass result = new MEnumClass();
                foreach (ContentTypeInfo info in Infos)
                {
                    result.Add(info);
                }
                return result;
            }
        }

        /// <summary>
        /// The installed content types with ObjectCount set to the number of items of their MIME
        /// types in DataStore (0 without a store).
        /// </summary>
        public object InformationWithCount
        {
            get
            {
                MEnumClass result = new MEnumClass();
                foreach (ContentTypeInfo info in Infos)
                {
                    int count = 0;
                    if (DataStore != null && info.MimeTypes.Length > 0)
                    {
                        MEnum items = DataStore.Get("Item", "Item.ItemType IN (\"" + string.Join("\",\"", info.MimeTypes) + "\")", "");
                        count = items != null ? items.Count : 0;
                    }
                    result.Add(new ContentTypeInfo(info.DisplayName, info.MimeTypes, info.ContentKeywordType) { ObjectCount = count });
                }
                return result;
            }
        }

        /// <summary>
        /// Null for a MIME type no installed content type supports.
        /// </summary>
        public INPContentType CreateBasedOnMimeType(string mimeType)
        {
            foreach (ContentTypeInfo info in Infos)
            {
                if (Array.IndexOf(info.MimeTypes, mimeType) >= 0)
                {
                    return new KeywordContentType(this, info.ContentKeywordType);
                }
            }
            return null;
        }

        private List<ContentTypeInfo> Infos
        {
            get
            {
                if (_infos == null)
                {
                    _infos = ReadContentTypes();
                }
                return _infos;
            }
        }

        private List<ContentTypeInfo> ReadContentTypes()
        {
            INPConnectionInfo ci = ConnectionInfo as INPConnectionInfo;
            string baseKey = ci != null && !string.IsNullOrEmpty(ci.RegistryKey) ? ci.RegistryKey : DefaultRegistryKey;
            List<ContentTypeInfo> infos = new List<ContentTypeInfo>();
            foreach (object[] ct in ContentTypes)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(baseKey + "\\ContentTypes\\" + (string)ct[0]))
                {
                    if (key == null)
                    {
                        continue;
                    }
                    List<string> mimeTypes = new List<string>();
                    foreach (string name in key.GetValueNames())
                    {
                        string mimeType = Convert.ToString(key.GetValue(name));
                        if (mimeType.Length > 0)
                        {
                            mimeTypes.Add(mimeType);
                        }
                    }
                    infos.Add(new ContentTypeInfo((string)ct[1], mimeTypes.ToArray(), (int)ct[2]));
                }
            }
            return infos;
        }

        private class ContentTypeInfo : ILBContentTypeInfo
        {
            public ContentTypeInfo(string displayName, string[] mimeTypes, int contentKeywordType)
            {
                DisplayName = displayName;
                MimeTypes = mimeTypes;
                ContentKeywordType = contentKeywordType;
            }

            public string DisplayName { get; private set; }
            public string[] MimeTypes { get; private set; }
            public int ContentKeywordType { get; private set; }
            public int ObjectCount { get; set; }
            public object SupportedMimeTypes { get { return MimeTypes; } }
        }

        /// <summary>
        /// Keywords of the item set in MItem, read from the item and from the items linked to it in
        /// the factory's data store.
        /// </summary>
        private class KeywordContentType : INPContentType
        {
            private const string NS_MdE = "http://sw.nokia.com/MdE";
            private const string NS_NokiaPhotos = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos";
            private const string NS_Search = "http://www.nokia.com/nokiaphotos/ns/nokiaphotossearch";
            // ENPKeywordType
            private const int FileContent = 2, LocationTag = 4, AutoLocationTag = 5, Tag = 6, Album = 8;

            private static readonly char[] Separators = " \t\r\n.,;:!?\"'()[]{}<>/\\|_-+=*&^%$#@~`".ToCharArray();

            private readonly NPCTFactoryClass _factory;
            private readonly int _contentKeywordType;

            public KeywordContentType(NPCTFactoryClass factory, int contentKeywordType)
            {
                _factory = factory;
                _contentKeywordType = contentKeywordType;
            }

            public object ConnectionInfo { get; set; }
            public object MItem { get; set; }
            public object Thumbnail { get; set; }
            public string DescriptiveName { get { return null; } }
            public int DisplayMode { get; set; }
            public object Resource { get { return null; } }
            public object ResourceLoader { get; set; }
            public string TypeName { get { return null; } }
            public object ImportableExtensions(object varSupportedExtensions) { return null; }
            public object PopulateMetaData(int nFlags) { return null; }
            public int ValidateObject(bool bRepopulate) { return 0; }

            public bool QueryCapability(int cap)
            {
                return false;
            }

            public void ForceUnload()
            {
            }

            public object Keywords
            {
                get
                {
                    MEnumClass keywords = new MEnumClass();
                    IMItem item = MItem as IMItem;
                    if (item == null)
                    {
                        return keywords;
                    }
                    AddWords(keywords, item.Properties["Title", NS_MdE] as string, _contentKeywordType);
                    string uri = item.Properties["URI", NS_MdE] as string;
                    if (!string.IsNullOrEmpty(uri))
                    {
                        AddWords(keywords, Path.GetFileNameWithoutExtension(uri.Replace('\\', '/')), FileContent);
                    }
                    IMDataStore ds = _factory.DataStore;
                    if (ds != null && !string.IsNullOrEmpty(item.GUID))
                    {
                        // tags and location tags: links item -> tag
                        foreach (IMItem linked in GetLinkedItems(ds, "Link.FromGUID", "ToGUID", item.GUID))
                        {
                            string itemType = linked.Properties["ItemType", NS_MdE] as string;
                            if (itemType == "application/vnd.nokia.mde.tag")
                            {
                                AddWords(keywords, linked.Properties["Title", NS_MdE] as string, Tag);
                            }
                            else if (itemType == "application/vnd.nokia.nokiaphotos.locationtag")
                            {
                                // Type 1 is an automatic (network) location tag
                                object type = linked.Properties["Type", NS_NokiaPhotos];
                                AddWords(keywords, linked.Properties["Title", NS_MdE] as string,
                                    type != null && Convert.ToInt32(type) == 1 ? AutoLocationTag : LocationTag);
                            }
                        }
                        // albums: links album -> item
                        foreach (IMItem linked in GetLinkedItems(ds, "Link.ToGUID", "FromGUID", item.GUID))
                        {
                            if ((linked.Properties["ItemType", NS_MdE] as string) == "application/vnd.nokia.mde.album")
                            {
                                AddWords(keywords, linked.Properties["Title", NS_MdE] as string, Album);
                            }
                        }
                    }
                    return keywords;
                }
            }

            private static List<IMItem> GetLinkedItems(IMDataStore ds, string linkField, string otherEnd, string guid)
            {
                List<IMItem> result = new List<IMItem>();
                MEnum links = ds.Get("Link", linkField + " = \"" + guid + "\"", "");
                if (links == null || links.Count == 0)
                {
                    return result;
                }
                List<string> guids = new List<string>();
                foreach (IMItem link in links)
                {
                    string other = link.Properties[otherEnd, NS_MdE] as string;
                    if (other != null)
                    {
                        guids.Add("\"" + other + "\"");
                    }
                }
                if (guids.Count == 0)
                {
                    return result;
                }
                MEnum items = ds.Get("Item", "Item.GUID IN (" + string.Join(",", guids.ToArray()) + ")", "");
                if (items != null)
                {
                    foreach (IMItem linked in items)
                    {
                        result.Add(linked);
                    }
                }
                return result;
            }

            private static void AddWords(MEnumClass keywords, string text, int type)
            {
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                foreach (string word in text.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
                {
                    MItemClass kw = new MItemClass();
                    kw.SchemaType = "SearchKeyword";
                    kw.Properties["Keyword", NS_Search] = word.ToLowerInvariant();
                    kw.Properties["Type", NS_Search] = (long)type;
                    keywords.Add(kw);
                }
            }
        }
    }
}
