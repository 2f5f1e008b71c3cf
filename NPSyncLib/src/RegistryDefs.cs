/*
 * Reads or writes one registry value per call, and the bWrite flag picks the direction, so one
 * sequence of calls can both load and save a settings object. On read, the current value of the
 * ref argument serves as the default when the name is missing. RegistryDefs holds registry key
 * paths and value names as constants.
 */
using System;
using System.Collections.Generic;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    class RegExch
    {
        /// <summary>
        /// Exchange a boolean value in the registry
        /// </summary>
        public static void ExchBool(ref bool val, Microsoft.Win32.RegistryKey key, string strRegPath, bool bWrite)
        {
            // Booleans are stored as the ints 1 and 0, and on read any nonzero stored int gives
            // true. The cast expects the stored value to be an int.
            int defVal = val ? 1 : 0;
            if (bWrite)
            {
                key.SetValue(strRegPath, defVal);
            }
            else
            {
                val = ((int)key.GetValue(strRegPath, defVal) != 0);
            }
        }
        /// <summary>
        /// Exchange a 'int' value in the registry
        /// </summary>
        public static void ExchInt(ref int val, Microsoft.Win32.RegistryKey key, string strRegPath, bool bWrite)
        {
            if (bWrite)
            {
                key.SetValue(strRegPath, val);
            }
            else
            {
                val = (int)key.GetValue(strRegPath, val);
            }
        }
        /// <summary>
        /// Exchange a String value in the registry
        /// </summary>
        public static void ExchString(ref string val, Microsoft.Win32.RegistryKey key, string strRegPath, bool bWrite)
        {
            if (bWrite)
            {
                key.SetValue(strRegPath, val);
            }
            else
            {
                object tmpVal = key.GetValue(strRegPath, val);
                // A null result, which comes only from a null default with the name missing,
                // becomes an empty string, so val is never null after a read.
                val = (tmpVal == null) ? "" : tmpVal.ToString();
            }
        }
        /// <summary>
        /// Exchange a string-list value in the registry
        /// </summary>
        public static void ExchStringList(ref List<string> val, char sep, Microsoft.Win32.RegistryKey key, string strRegPath, bool bWrite)
        {
            if (bWrite)
            {
                // Items are joined with sep between them. While str is still empty, an empty item
                // adds nothing and no separator, so leading empty items are dropped. An item
                // containing sep would split into extra items on read.
                string str = "";

                foreach (string s in val)
                {
                    if (str.Length > 0)
                    {
                        str += sep;
                    }
                    str += s;
                }

                key.SetValue(strRegPath, str);
            }
            else
            {
                // This clears the caller's list first, so a missing or empty value leaves it
                // empty. Otherwise val is replaced by a new list, for example "a;b" with sep ';'
                // gives ["a","b"].
                val.Clear();

                object o = key.GetValue(strRegPath, "");
                if ((o != null) && (!string.IsNullOrEmpty((string)o)))
                    val = new List<string>(o.ToString().Split(sep));
            }
        }
    }

    /// <summary> Registry define '_' Constants</summary>
    public class RegistryDefs
    {
        /// <summary>
        /// Update location registry settings
        /// </summary> 
        public static readonly string HKLM_UPDATELIBCONFIG_REGPATH = "Software\\Nokia\\Update Manager";
        public static readonly string HVALUE_UPDATE_URL = "UpdateURL";
        public static readonly string HVALUE_KNOWN_MCS = "knownMCs";

        public static readonly string HKCU_UPDATELIBCONFIG_REGPATH = @"Software\Nokia\Nseries Update Manager";
        public static readonly string HVALUE_UPDATE_INTERVAL = @"Interval";
        public static readonly string HVALUE_ADVERTISE_NEW_SW = @"ReportNewSW";

    }
}
