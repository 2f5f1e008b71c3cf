using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Win32;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.MPlatform.MDataStore;
using System.Collections.Generic;


namespace Nokia.NokiaPhotos.ClassLibrary
{
  public static class NPUtilities
  {
    // registry keys for NP. It is in Software\Nokia\NokiaPhotos (Software\Nokia is root for all Nokia apps)
    public const string NP_HKEY_CURRENT_USER = @"Software\Nokia\NokiaPhotos";

    public const string NP_HKEY_LOCAL_MACHINE = @"Software\Nokia\NokiaPhotos";

    // this is the registry path where we have the logging settings (we are using a singleton of our own logger)
    public const string NP_HKEY_CURRENT_USER_LOGGING = @"Software\Nokia\Logging\NokiaPhotos";

    // the relative registry path for backup and restore feature - it is relative to NP_HKEY_CURRENT_USER
    public const string NP_REGSUBKEY_BACKUPSERVICE = @"\Backup and Restore";

    // this is the path to backup restore settings in the registry
    public const string BACKUP_RESTORE_REGISTRY_KEY = @"HKEY_CURRENT_USER\Software\Nokia\NokiaPhotos";

    public const string NP_REGVALUE_BACKUPSERVICE_CURRENTFOLDER = "Current Restore Folder";
    public const string NP_REGVALUE_BACKUPSERVICE_LASTBACKUPDATE = "Last backup date";

    public const string NP_REGVALUE_TIMELINE_LASTDATE = "Timeline last date";

    public const string NP_REGVALUE_FILE_IMPORT_DIR = "FileImportDir";

    public const string NP_REGVALUE_FILE_EXPORT_DIR = "FileExportDir";

    public const string NP_REGVALUE_DIR_IMPORT_DIR = "DirectoryImportDir";

    public const string NP_REGVALUE_OP_ROOT = "OnlinePrinting";

    public const string NP_REGVALUE_CULTURE_ID = "Culture";

    // Config database keys
    public const string NP_CDB_ID = "ServiceId";

    public const string NP_CDB_NEXT_UPDATE = "NextUpdateTime";

    // install directory
    public const string NP_INSTALLDIR= "InstallDir";

    /// <summary>
    /// The install path comes from HKLM; when the value is absent or empty, the directory of the
    /// executing assembly is used instead.
    /// </summary>
    public static Uri GetInstallDirectory()
    {
      string strDir = "";
      RegistryKey localMachine = Registry.LocalMachine;
      RegistryKey rkNP = localMachine.OpenSubKey(NPUtilities.NP_HKEY_LOCAL_MACHINE, false);
      if (rkNP != null && rkNP.GetValue(NP_INSTALLDIR) != null)
      {
        strDir = (string)rkNP.GetValue(NP_INSTALLDIR);
      }

      if (strDir.Length <= 0) 
      {
        // in development environment, use the running directory as install directory
        return GetAssemblyDirectory();
      }
      return new Uri(strDir);
    }

    public static Uri GetAssemblyDirectory()
    {
      // Location is a local file path, so the result is a file URI with no trailing separator.
      return new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
    }

    public static CultureInfo GetCultureInfo()
    {
      return Thread.CurrentThread.CurrentCulture;
    }

    /// <summary>
    /// value is changed only when the key and the named value both exist; otherwise it is left as
    /// passed in and false is returned.
    /// </summary>
    public static bool GetCurrentUserRegistryValue(string subKey, string name, ref Object value)
    {
      RegistryKey currentUser = Registry.CurrentUser;
      RegistryKey rkNP = currentUser.OpenSubKey(subKey, false);

      if (rkNP != null)
      {
        Object regValue = rkNP.GetValue(name);
        if (regValue != null) // check whether it is really there (not null)
        {
          value = regValue;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Points every MIME type of the given schema types at the sync image or video folder; it
    /// returns false and sets no per-type path if either folder is invalid or cannot be created.
    /// </summary>
    public static bool ConfigureDSPaths(IMDataStore ds, string[] schematypes)
    {
      NPOptionsController c = new NPOptionsController();
      c.Init();

      // reset the paths for all the IDs to be sure
      ds.Config.set_ItemStoragePath("", "");

      string strVideoPath = "";
      string strImagePath = "";

      bool fIsSyncFolderCreated = false;
      if (FileUtilities.IsValidPath(c.SyncVideoFolder) &&
        FileUtilities.IsValidPath(c.SyncImageFolder))
      {
        strImagePath = FileUtilities.GetFullPath(c.SyncImageFolder);
        strVideoPath = FileUtilities.GetFullPath(c.SyncVideoFolder);

        // The video folder is created only if the image folder succeeded, because && stops early.
        fIsSyncFolderCreated = FileUtilities.TryCreateDirectory(strImagePath) && FileUtilities.TryCreateDirectory(strVideoPath);
      }

      if (!fIsSyncFolderCreated)
      {
        return false;
      }

      foreach (string schematype in schematypes)
      {
        // Only "Video" uses the video folder; every other schema type, including unknown ones,
        // uses the image folder.
        if (schematype == "Video")
        {
          // The indexer throws if the schema type has no entry in the map.
          List<string> clsidsVideo = NPCTHelper.Instance.SchemaTypeToCLSIDs[schematype];
          foreach (string clsid in clsidsVideo)
          {
            ConfigureCLSIDPath(clsid, strVideoPath, ds);
          }
        }
        else
        {
          List<string> clsidsImage = NPCTHelper.Instance.SchemaTypeToCLSIDs[schematype];
          foreach (string clsid in clsidsImage)
          {
            ConfigureCLSIDPath(clsid, strImagePath, ds);
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Reads the path of the current user's My Video folder from the registry.
    /// </summary>
    public static string GetMyVideosPath()
    {
      RegistryKey currentUser = Registry.CurrentUser;
      RegistryKey rkSF = currentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");

      if (rkSF == null)
      {
        return "";
      }

      // Returns null when the value is absent, unlike the empty string returned when the key is
      // missing.
      return (string)rkSF.GetValue("My Video");
    }

    /// <summary>
    /// Sets the given folder for each MIME type of the CLSID; a later call for the same MIME type
    /// overrides an earlier one.
    /// </summary>
    private static void ConfigureCLSIDPath(string clsid, string path, IMDataStore ds)
    {
      List<string> mimetypes = NPCTHelper.Instance.GetMimeTypes(clsid);
      foreach (string mime in mimetypes)
      {
        ds.Config.set_ItemStoragePath(mime, path);
      }
    }

  }
}
