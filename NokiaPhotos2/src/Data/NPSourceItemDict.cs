/*
 * Dictionary of source items keyed by a normalized location string: the key is trimmed, lowercased
 * and ends with a backslash. Each add, remove, lookup and indexer call normalizes its key first,
 * so spellings that differ only in these ways find the same entry.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Contracts = System.Diagnostics.Contracts;

#endregion

namespace Nokia.NokiaPhotos.Data
{
    public class NPSourceItemDict : Dictionary<string, NPSourceItem>
    {
        #region Construction
        public void Add(NPSourceItem si)
        {
            base.Add(ProcessKey(si.Location), si);
        }

        public bool Remove(string strUniqueId)
        {
            return base.Remove(ProcessKey(strUniqueId));
        }

        public bool Remove(NPSourceItem si)
        {
            return base.Remove(ProcessKey(si.Location));
        }

        /// <summary>
        /// Process input key to match with key format
        /// We could use also HashSet with comparer...
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        private static string ProcessKey(string strInput)
        {
            // Example: " C:\Photos " becomes "c:\photos\"; a key that already ends in "\" gets no
            // second one. A null key throws.
            string strReturn = strInput.Trim().ToLower();
            if (strReturn.EndsWith("\\") == false)
            {
                strReturn += "\\";
            }
            return strReturn;
        }

        public bool ContainsKey(string strUniqueId)
        {
            return base.ContainsKey(ProcessKey(strUniqueId));
        }

        public bool Contains(NPSourceItem si)
        {
            return base.ContainsKey(ProcessKey(si.Location));
        }

        public new NPSourceItem this[string strUniqueId]
        {
            get
            {
                string localKey = ProcessKey(strUniqueId);
                // ContainsKey normalizes again, which leaves an already normalized key unchanged.
                if (ContainsKey(localKey) == true)
                {
                    return base[localKey];
                }
                return null;
            }

            set
            {
                string localKey = ProcessKey(strUniqueId);
                if (this.ContainsKey(localKey) == true)
                {
                    base[localKey] = value;
                }
                else
                {
                    // A missing key adds the value under its own Location, not under strUniqueId.
                    this.Add(value);
                }
            }
        }
        #endregion
    }
}
