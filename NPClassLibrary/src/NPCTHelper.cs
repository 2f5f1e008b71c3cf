using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.ClassLibrary
{
  /// <summary>
  /// What the program knows about its content types: the installed content types are the
  /// subkeys of HKLM &lt;RegistryKey&gt;\ContentTypes named by their class GUID, each value holding
  /// one MIME type (the data 030 NPFilterController reads). Each content type belongs to one
  /// MdE schema type.
  /// </summary>
  public class NPCTHelper
  {
    /// <summary>
    /// A MIME type to schema type map whose indexer gives null for an unknown MIME type.
    /// </summary>
    public class MimeTypeMap : Dictionary<string, string>
    {
      public MimeTypeMap() : base(StringComparer.OrdinalIgnoreCase) { }

      public bool Contains(string mimeType)
      {
        return mimeType != null && ContainsKey(mimeType);
      }

      public new string this[string mimeType]
      {
        get
        {
          string schemaType;
          if (mimeType != null && TryGetValue(mimeType, out schemaType))
          {
            return schemaType;
          }
          return null;
        }
        set { base[mimeType] = value; }
      }
    }

    private const string NS_MdE = "http://sw.nokia.com/MdE";

    // The content type classes and the schema type of their items.
    private static readonly Dictionary<Guid, string> ContentTypeSchemaTypes = new Dictionary<Guid, string>
    {
      { new Guid("{C1B6DBC4-C3C6-446b-A8D4-1A88E5B8645D}"), "Image" },
      { new Guid("{7F088518-940D-4314-AFAF-11FAAA992FC2}"), "Video" },
      { new Guid("{26EA8756-7D2B-43e3-8813-3A7017EC7F83}"), "TextNote" },
      { new Guid("{5656A651-62A2-400f-928D-7A0D00C94C05}"), "Message" },
      { new Guid("{64641BCA-D9A8-4f0f-8567-BB128D91DE66}"), "Message" },
      { new Guid("{72F550A3-E8F3-4209-A84C-FC5E3E3DA178}"), "BlogEntry" },
      { new Guid("{99DD40BF-5F4C-4598-B503-F475835949CD}"), "Audio" },
    };

    // Items shown around the visual items: albums, tags and the contexts linked to them.
    private static readonly HashSet<string> NonVisualMimeTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
      "application/vnd.nokia.mde.album",
      "application/vnd.nokia.mde.tag",
      "application/vnd.nokia.nokiaphotos.locationtag",
      "application/vnd.nokia.mde.locationcontext",
      "application/vnd.nokia.mde.calendarcontext",
      "application/vnd.nokia.mde.contactcontext",
    };

    // The content type capabilities are numbered from 0 (027 ELBCTCapability, Print .. ViewInSlideshow).
    private const int CapabilityCount = 17;

    private static NPCTHelper _instance;

    private readonly Dictionary<Guid, List<string>> _clsidMimeTypes = new Dictionary<Guid, List<string>>();
    private readonly Dictionary<string, List<string>> _schemaTypeToCLSIDs = new Dictionary<string, List<string>>();
    private readonly MimeTypeMap _mimeTypeToSchemaType = new MimeTypeMap();

    /// <summary>
    /// Null until Init.
    /// </summary>
    public static NPCTHelper Instance
    {
      get { return _instance; }
    }

    public static void Init(NPCOMUtilityObjectsLib.INPConnectionInfo connectionInfo)
    {
      string baseKey = NPUtilities.NP_HKEY_LOCAL_MACHINE;
      if (connectionInfo != null && !string.IsNullOrEmpty(connectionInfo.RegistryKey))
      {
        baseKey = connectionInfo.RegistryKey;
      }
      NPCTHelper helper = new NPCTHelper();
      helper.Load(baseKey + "\\ContentTypes");
      _instance = helper;
    }

    private void Load(string contentTypesKey)
    {
      using (RegistryKey key = Registry.LocalMachine.OpenSubKey(contentTypesKey))
      {
        if (key == null)
        {
          return;
        }
        foreach (string name in key.GetSubKeyNames())
        {
          Guid clsid;
          string schemaType;
          if (!Guid.TryParse(name, out clsid) || !ContentTypeSchemaTypes.TryGetValue(clsid, out schemaType))
          {
            continue;
          }
          List<string> mimeTypes = new List<string>();
          using (RegistryKey ctKey = key.OpenSubKey(name))
          {
            foreach (string valueName in ctKey.GetValueNames())
            {
              string mimeType = Convert.ToString(ctKey.GetValue(valueName));
              if (mimeType.Length > 0 && !mimeTypes.Contains(mimeType))
              {
                mimeTypes.Add(mimeType);
              }
              if (mimeType.Length > 0 && !_mimeTypeToSchemaType.ContainsKey(mimeType))
              {
                _mimeTypeToSchemaType.Add(mimeType, schemaType);
              }
            }
          }
          _clsidMimeTypes[clsid] = mimeTypes;
          if (!_schemaTypeToCLSIDs.ContainsKey(schemaType))
          {
            _schemaTypeToCLSIDs[schemaType] = new List<string>();
          }
          _schemaTypeToCLSIDs[schemaType].Add(name);
        }
      }
    }

    /// <summary>
    /// The class GUIDs (registry form) of the content types of each schema type.
    /// </summary>
    public Dictionary<string, List<string>> SchemaTypeToCLSIDs
    {
      get { return _schemaTypeToCLSIDs; }
    }

    public MimeTypeMap MimeTypeToSchemaType
    {
      get { return _mimeTypeToSchemaType; }
    }

    public IEnumerable<int> Capabilities
    {
      get { return Enumerable.Range(0, CapabilityCount); }
    }

    /// <summary>
    /// The MIME types of the given content type classes, in any GUID notation; unknown classes add
    /// nothing.
    /// </summary>
    public List<string> GetMimeTypes(params string[] clsids)
    {
      List<string> result = new List<string>();
      foreach (string s in clsids)
      {
        Guid clsid;
        List<string> mimeTypes;
        if (Guid.TryParse(s, out clsid) && _clsidMimeTypes.TryGetValue(clsid, out mimeTypes))
        {
          foreach (string mimeType in mimeTypes)
          {
            if (!result.Contains(mimeType))
            {
              result.Add(mimeType);
            }
          }
        }
      }
      return result;
    }

    public List<string> GetMimeTypesBySchemaType(string schemaType)
    {
      List<string> clsids;
      if (!_schemaTypeToCLSIDs.TryGetValue(schemaType, out clsids))
      {
        return new List<string>();
      }
      return GetMimeTypes(clsids.ToArray());
    }

    public bool IsItemOfSchemaType(IMItem item, string schemaType)
    {
      return item != null && _mimeTypeToSchemaType[GetItemType(item)] == schemaType;
    }

    public bool IsSupportedType(IMItem item)
    {
      return IsSupportedVisualType(item) || IsSupportedNonVisualType(item);
    }

    public bool IsSupportedVisualType(IMItem item)
    {
      return item != null && IsSupportedVisualType(GetItemType(item));
    }

    public bool IsSupportedVisualType(string mimeType)
    {
      return _mimeTypeToSchemaType.Contains(mimeType);
    }

    public bool IsSupportedNonVisualType(IMItem item)
    {
      return item != null && IsSupportedNonVisualType(GetItemType(item));
    }

    public bool IsSupportedNonVisualType(string mimeType)
    {
      return mimeType != null && NonVisualMimeTypes.Contains(mimeType);
    }

    public static bool IsLink(IMItem item)
    {
      return item != null && item.SchemaType == "Link";
    }

    private static string GetItemType(IMItem item)
    {
      return item.Properties["ItemType", NS_MdE] as string;
    }
  }
}
