using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Nokia.NokiaPhotos.ClassLibrary
{
  /// <summary>
  /// File and folder helpers used by the option paths, the image rotation and the export,
  /// duplication and transcoding controllers.
  /// </summary>
  public static class FileUtilities
  {
    /// <summary>
    /// True for a non-empty path without invalid characters that can be made absolute.
    /// </summary>
    public static bool IsValidPath(string path)
    {
      if (string.IsNullOrEmpty(path) || path.Trim().Length == 0)
      {
        return false;
      }
      if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
      {
        return false;
      }
      try
      {
        Path.GetFullPath(path);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    public static string GetFullPath(string path)
    {
      return Path.GetFullPath(Environment.ExpandEnvironmentVariables(path));
    }

    /// <summary>
    /// Creates the directory if it is missing; false when it cannot be created.
    /// </summary>
    public static bool TryCreateDirectory(string path)
    {
      try
      {
        Directory.CreateDirectory(path);
        return Directory.Exists(path);
      }
      catch (Exception)
      {
        return false;
      }
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, int cchBuffer);

    /// <summary>
    /// The 8.3 form of an existing path; where the system gives none, the path itself.
    /// </summary>
    public static string GetShortFilePath(string path)
    {
      try
      {
        StringBuilder sb = new StringBuilder(1024);
        int len = GetShortPathName(path, sb, sb.Capacity);
        if (len > 0 && len < sb.Capacity)
        {
          return sb.ToString();
        }
      }
      catch (Exception)
      {
        // no kernel32 (not Windows)
      }
      return path;
    }

    /// <summary>
    /// Returns the path itself when no file or folder has that name, else the first free
    /// "name (n).ext" in the same folder.
    /// </summary>
    public static string MakeFilenameUnique(string path)
    {
      if (!File.Exists(path) && !Directory.Exists(path))
      {
        return path;
      }
      string dir = Path.GetDirectoryName(path);
      string name = Path.GetFileNameWithoutExtension(path);
      string ext = Path.GetExtension(path);
      for (int i = 1; ; i++)
      {
        string candidate = Path.Combine(dir, string.Format(CultureInfo.InvariantCulture, "{0} ({1}){2}", name, i, ext));
        if (!File.Exists(candidate) && !Directory.Exists(candidate))
        {
          return candidate;
        }
      }
    }

    public static string ConvertFileSize(long size, CultureInfo ci)
    {
      return StringUtilities.FormatBytesValue(size, ci);
    }
  }
}
