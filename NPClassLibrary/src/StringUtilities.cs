/*
 * Turns byte counts into readable sizes with localized unit labels, and offers two string-list
 * helpers: one finds entries absent from another sequence, one splits comma text into unique
 * trimmed items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nokia.NokiaPhotos.NPResources;
using System.Globalization;

namespace Nokia.NokiaPhotos.ClassLibrary
{
  public class StringUtilities
  {
    /// <summary>
    /// Uses invariant culture, so decimal separators ignore the user's locale.
    /// </summary>
    public static string FormatBytesValue(double bytes)
    {
      return FormatBytesValue(bytes, CultureInfo.InvariantCulture);
    }

    public static string FormatBytesValue(double bytes, CultureInfo ci)
    {
      string str;

      // Binary steps of 1024; gigaScale is 1073741824, which still fits in int.
      const int scale = 1024;
      const int megaScale = scale * scale;
      const int gigaScale = megaScale * scale;

      if (bytes >= gigaScale)
      {
        str = string.Format(ci, "{0:n2}", bytes / gigaScale);
        str += " ";
        str += NPResourceUtilities.GetUIString("dia_imp_items_Gb");
      }
      else if (bytes >= megaScale)
      {
        // E.g. 1572864 bytes gives "1.50" followed by the Mb label.
        str = string.Format(ci, "{0:n2}", bytes / megaScale);
        str += " ";
        str += NPResourceUtilities.GetUIString("dia_imp_items_Mb");
      }
      else if (bytes >= scale)
      {
        str = string.Format(ci, "{0:n2}", bytes / scale);
        str += " ";
        str += NPResourceUtilities.GetUIString("dia_imp_items_kb");
      }
      else
      {
        // Below 1024 the fraction is truncated: 512.7 shows as "512".
        str = string.Format(ci, "{0:d}", (int)bytes);
        str += " ";
        str += NPResourceUtilities.GetUIString("dia_imp_items_bytes");
      }

      return str;
    }

    /// <summary>
    /// Keeps compareTo's order and duplicates; null compareTo gives an empty list, null compare
    /// returns all entries.
    /// </summary>
    public static List<string> MissingStrings(IEnumerable<string> compareTo, IEnumerable<string> compare)
    {
      List<string> missing = new List<string>();

      if (compareTo != null)
      {

        bool found;

        foreach (string s in compareTo)
        {
          found = false;
          if (compare != null)
          {
            foreach (string t in compare)
            {
              if (s == t)
              {
                found = true;
                break;
              }
            }
          }
          if (!found)
          {
            missing.Add(s);
          }

        }

      }

      return missing;
    }

    /// <summary>
    /// Null input throws; " a, b,,a " yields [a, b], dropping blanks and repeats.
    /// </summary>
    public static List<string> StringToList(string strRaw)
    {
      List<string> listResult = new List<string>();

      var rawList = strRaw.Split(new char[] { ',' });

      foreach (string s in rawList)
      {
        string e = s.Trim();
        if (e.Length > 0 && !listResult.Contains(e))
        {
          listResult.Add(e);
        }
      }
      return listResult;
    }
  }
}
