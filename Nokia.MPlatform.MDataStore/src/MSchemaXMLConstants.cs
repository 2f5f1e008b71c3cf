/*
 * Holds the fixed element and attribute names of the schema XML as string constants, and gives the
 * assembly and the class fixed GUIDs for COM interop.
 */
using System;
using System.Runtime.InteropServices;

[assembly: Guid("4360982D-EFE7-4C60-B8E9-6F46C94C37CF")]

namespace Nokia.MPlatform.MDataStore {
  /// <summary>
  /// Being abstract, the class cannot be instantiated, so its names are reached only through the
  /// class itself.
  /// </summary>
  [GuidAttribute("CAF7BAC9-B95B-4FA3-9208-A4EF6D2EB71D")]
  public abstract class MSchemaXMLConstants	{
    /// <summary>
    /// Element names. The values are compile-time constants, so they are copied into each assembly
    /// that uses them, and changing one means rebuilding those callers too.
    /// </summary>
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_SCHEMA = "schema";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_SCHEMATYPE = "schematype";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_PROPERTY = "property";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_INDEX = "index";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_PARENT = "parent";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_ASPECTOF = "aspectof";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_NOSTORESNAMESPACE = "nostoresnamespace";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_FLATTENEDASPECT = "flattenedaspect";

    /// <summary>
    /// Attribute names, read or written on the elements listed above.
    /// </summary>
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_ATTRIB_GUID = "guid";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_ATTRIB_NAME = "name";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_ATTRIB_ROOT = "root";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_ATTRIB_TYPE = "type";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_ATTRIB_DEFAULT = "default";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_ATTRIB_CANBENULL = "canbenull";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_ATTRIB_NAMESPACE = "namespace";
    [MarshalAs(UnmanagedType.BStr)]public const string SCHEMA_XML_ATTRIB_FLATTENED = "flattened";
  }
}
