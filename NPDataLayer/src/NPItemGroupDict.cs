/*
 * A dictionary of item groups keyed by each group's UniqueId in lower case, so lookups, removals
 * and indexer access ignore letter case. Each of its own Add, Remove, ContainsKey and indexer
 * members lowers the key before reaching the base dictionary. ToString puts each group's text on
 * its own line.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using NPCOMUtilityObjectsLib;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using System.Text;

namespace Nokia.Photos
{
	public class NPItemGroupDict: Dictionary<string, NPItemGroup>
    {
        /// <summary>
        /// Adding a group whose UniqueId differs from an existing one only in case throws, as
        /// Dictionary.Add does for any duplicate key.
        /// </summary>
        public void Add(NPItemGroup ig)
        {
            this.Add(ig.UniqueId.ToLower(), ig);
        }

        public bool Remove(string strUniqueId)
        {
            return base.Remove(strUniqueId.ToLower());
        }

        public bool Remove(NPItemGroup ig)
        {
            return this.Remove(ig.UniqueId.ToLower());
        }

        /// <summary>
        /// Declared with new, so the key is lowered only when the call goes through an
        /// NPItemGroupDict reference. Through a Dictionary reference, the base method gets the key
        /// as given.
        /// </summary>
        public new bool ContainsKey(string strUniqueId)
        {
            return base.ContainsKey(strUniqueId.ToLower());
        }

        public bool Contains(NPItemGroup ig)
        {
            return base.ContainsKey(ig.UniqueId.ToLower());
        }

        public new NPItemGroup this[string strUniqueId]
        {
            get
            {
                return base[strUniqueId.ToLower()];
            }
            set
            {
                base[strUniqueId.ToLower()] = value;
            }
        }

        public override string ToString()
        {
            StringBuilder strb = new StringBuilder();

            foreach (NPItemGroup ig in this.Values)
            {
                strb.AppendLine(ig.ToString());
            }
            return strb.ToString();
        }
    }
}
