/*
 * Holds a filter as a single string, a flat string list or a list of string lists, and reports
 * whether any of them is set.
 */
using System.Collections.Generic;

namespace Nokia.Photos
{
    public class NPFilterData
    {
        public List<string> List
        {
            set { m_List = value; }
            get { return m_List; }
        }

        public List<List<string>> ListOfLists
        {
            set { m_ListOfLists = value; }
            get { return m_ListOfLists; }
        }

        public string Filter
        {
            set
            {
                // Setting the string drops List but leaves ListOfLists untouched, so only the
                // string and ListOfLists remain.
                m_strFilter = value;
                m_List = null;
            }
            get
            {
                return m_strFilter;
            }
        }

        public bool IsFilter
        {
            get
            {
                // A null value and an empty one both count as unset.
                return ((m_strFilter != null) && (m_strFilter.Length > 0)) ||
                       ((m_List != null) && (m_List.Count > 0)) ||
                       ((m_ListOfLists != null) && (m_ListOfLists.Count > 0));
            }
        }

        private List<string> m_List;
        private List<List<string>> m_ListOfLists;
        private string m_strFilter;
    }
}
