/*
 * Keeps a keyword index for items and answers searches against it. When an item is added, updated
 * or deleted, keywords come from the item's CTFactory object and are stored as SearchKeyword
 * records, with Link records from each keyword GUID (FromGUID) to the item GUID (ToGUID). Searches
 * split the text into words and pull out day names, month names, years, day numbers, three-number
 * dates and content-type display words. Those words filter items in the main datastore by
 * CreationDate and type; the other words are matched by SQL against an SQLite file. Suggestions
 * run on a worker thread and report back through an event. Init must run before any datastore or
 * database access, because it supplies the stores and the database folder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using LBContentTypeLib;
using NPCOMUtilityObjectsLib;
using NPDatabaseLib;
using System.Globalization;
using System.Collections.Specialized;
using System.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Nokia.NokiaPhotos.ClassLibrary;


namespace Nokia.NokiaPhotos.NPSearchLib
{
    /// <summary>
    /// The SearchDS, DataStore and CTFactory getters read their fields under _initLocker, the same
    /// lock Init writes them under. This lets a worker thread started by GetSuggestionListAsync see
    /// the values Init set on another thread.
    /// </summary>
    public class NPKeywordManager : INPKeywordSearch, INPKeywordManager, INotifyPropertyChanged, INPTypeFilterable
    {
        /// <summary>
        /// Signature run with BeginInvoke so that GetSuggestionListAsyncImpl runs on a thread-pool
        /// thread.
        /// </summary>
        private delegate void WorkerEventHandler(string search, int maxResults, AsyncOperation asyncOp);

        /// <summary>
        /// Bit layout of the date-word flags built in EnhancedSearch. Bits 0-6 are weekdays, with
        /// Sunday in bit 0 to match the order of .NET DayNames. Bits 8-20 are months, so month
        /// index i (0 = January) is MonthJan &lt;&lt; i; for example March gives 0x100 &lt;&lt; 2 =
        /// 0x400. The two MASK values let IsSearchDate test whether any weekday or any month was
        /// asked for.
        /// </summary>
        [Flags]
        private enum NPSearchDate
        {
            DaySun = 0x01,
            DayMon = 0x02,
            DayTue = 0x04,
            DayWed = 0x08,
            DayThu = 0x10,
            DayFri = 0x20,
            DaySat = 0x40,
            DayMASK = 0xFF,

            MonthJan = 0x100,
            MonthFeb = 0x200,
            MonthMar = 0x400,
            MonthApr = 0x800,
            MonthMay = 0x1000,
            MonthJun = 0x2000,
            MonthJul = 0x4000,
            MonthAug = 0x8000,
            MonthSep = 0x10000,
            MonthOct = 0x20000,
            MonthNov = 0x40000,
            MonthDec = 0x80000,
            Month13 = 0x100000,
            MonthMASK = 0xFFFF00

        };

        /// <summary>
        /// Order of day, month and year in a typed date. COUNT is not an order; it only bounds the
        /// fallback loop in FormattedDateSearch that tries every order.
        /// </summary>
        private enum NPShortDateOrder
        {
            MMDDYY = 0,
            DDMMYY,
            YYMMDD,
            COUNT
        };

        const int LOCALE_IDATE = 33;
        /// <summary>
        /// Number of type codes 0..13. The constructor and ExcludeTypes fill _includeTypes from
        /// this range, and GetTypeFilter adds no filter while all of them are included.
        /// </summary>
        const int CONTENT_TYPE_COUNT = 14;
        const string MDE_NAMESPACE = "http://sw.nokia.com/MdE";
        const string SEARCH_NAMESPACE = "http://www.nokia.com/nokiaphotos/ns/nokiaphotossearch";

        [DllImport("kernel32.dll", EntryPoint = "GetLocaleInfo", CharSet = CharSet.Unicode)]
        public static extern int GetLocaleInfo(int Locale, int LCType, [In, MarshalAs(UnmanagedType.LPWStr)]string lpLCData, int cchData);

        private NPShortDateOrder _eShortDateOrder = new NPShortDateOrder();
        private IMDataStore _dataStore;
        private IMDataStore _searchDataStore;
        IMDataStore SearchDS
        {
            get
            {
                IMDataStore searchDatastore;
                lock (_initLocker)
                    searchDatastore = _searchDataStore;
                return searchDatastore;
            }
        }
        private LBContentTypeLib.INPCTFactory _ctFactory;
        public LBContentTypeLib.INPCTFactory CTFactory
        {
            get
            {
                LBContentTypeLib.INPCTFactory factory;
                lock (_initLocker)
                    factory = _ctFactory;
                return factory;
            }
        }
        
        /// <summary>
        /// Content type info list loaded once in InitializeCTFactory. EnhancedSearch and both
        /// AddEnhancedSuggestion overloads read each entry's DisplayName, and EnhancedSearch also
        /// reads its SupportedMimeTypes.
        /// </summary>
        private IMEnum _ctInfos;

        private string[][] _days = new string[2][];      // short and long day names
        private string[][] _months = new string[2][]; // short and long month names
        private string m_strMSearchDataStorePath;
        private string m_strKeywordDbPath;
        /// <summary>
        /// Keyed by mime type, so that each mime type asks the CTFactory for an object only once. A
        /// null result is cached as well.
        /// </summary>
        private Dictionary<string, INPContentType> _ctCache = new Dictionary<string, INPContentType>();
        public IMDataStore DataStore
        {
            get
            {
                IMDataStore datastore;
                lock (_initLocker)
                    datastore = _dataStore;
                return datastore;
            }
        }

        private NPDBSQLite3 m_SqliteDB = null;
        object _initLocker = new object();
        private List<int> _includeTypes = new List<int>();
        /// <summary>
        /// _includeTypes is what the SQL type filter reads. _excludeTypes only holds the list last
        /// assigned through ExcludeTypes and stays null until then.
        /// </summary>
        private List<int> _excludeTypes = null; // this is used to provide the list as property for clients of this class

        public NPKeywordManager()
        {
            // initialize date fields
            System.Globalization.CultureInfo myCultureInfo = new System.Globalization.CultureInfo(Nokia.NokiaPhotos.ClassLibrary.NPUtilities.GetCultureInfo().Name);
            // The day-name arrays used below do not depend on FirstDayOfWeek; .NET always orders
            // them from Sunday. That keeps _days index i equal to bit i of NPSearchDate.
            myCultureInfo.DateTimeFormat.FirstDayOfWeek = DayOfWeek.Monday;
            _days[0] = myCultureInfo.DateTimeFormat.AbbreviatedDayNames;
            _days[1] = myCultureInfo.DateTimeFormat.DayNames;
            _months[0] = myCultureInfo.DateTimeFormat.AbbreviatedMonthNames;
            _months[1] = myCultureInfo.DateTimeFormat.MonthNames;

            // The LOCALE_IDATE order (0 MDY, 1 DMY, 2 YMD) of the culture's short date pattern.
            string datePattern = myCultureInfo.DateTimeFormat.ShortDatePattern.ToLowerInvariant();
            // IndexOf positions in the lowercased pattern decide the order. "dd.mm.yyyy" gives
            // y=6, m=3 and d=0, so the result is DDMMYY. "m/d/yyyy" gives MMDDYY. "yyyy-mm-dd"
            // gives YYMMDD because y comes before m.
            _eShortDateOrder = datePattern.IndexOf('y') < datePattern.IndexOf('m') ? NPShortDateOrder.YYMMDD
                : (datePattern.IndexOf('d') < datePattern.IndexOf('m') ? NPShortDateOrder.DDMMYY : NPShortDateOrder.MMDDYY);

            // The completion callback has to exist before any async suggestion request can finish.
            InitializeDelegates();
            // All 14 type codes start out included, so GetTypeFilter returns null and queries are
            // not filtered by type until ExcludeTypes is set.
            for (int nIndex = 0; nIndex < CONTENT_TYPE_COUNT; nIndex++)
            {
                _includeTypes.Add(nIndex);
            }

        }

        ~NPKeywordManager()
        {
            // Assigning anything to SqliteDB runs the setter, which closes the open connection and
            // ignores the value.
            SqliteDB = null;
            _ctCache.Clear();
        }

        public void Init(IMDataStore datastore, IMDataStore keywordDatastore, INPConnectionInfo conInfo)
        {
            // Stores, path and factory are set together under one lock, so readers never see some
            // of them from one Init call and the rest from another.
            lock (_initLocker)
            {
                _dataStore = datastore;
                _searchDataStore = keywordDatastore;
                m_strMSearchDataStorePath = conInfo.MSearchDataStorePath;
                // The CTFactory getter used inside re-enters _initLocker on the same thread, which
                // Monitor-based lock allows.
                InitializeCTFactory(conInfo);
            }
        }

        private void InitializeCTFactory(INPConnectionInfo conInfo)
        {
            // Only the first Init creates the factory; later calls keep the existing factory, its
            // connection info and the loaded _ctInfos.
            if (null == _ctFactory)
            {
                _ctFactory = new NPCTFactoryClass();
                _ctFactory.ConnectionInfo = conInfo;
                _ctFactory.DataStore = _dataStore;
                
                // ContentType infos will load with dsclient atload! 
                using (NPPerformanceTimer NPPt = new NPPerformanceTimer("Fetching ContentType infos."))
                {
                    // Goes through the CTFactory property, which relocks _initLocker. The caller
                    // already holds that lock, so this does not block.
                    _ctInfos = (IMEnum)this.CTFactory.Information;
                }
            }
        }

        /// <summary>
        /// Keeps the first occurrence of each string in source order, using ordinal, case-sensitive
        /// matching, for example ["a","b","a"] becomes ["a","b"]. The Contains check makes it
        /// quadratic in the list length.
        /// </summary>
        private List<string> RemoveDuplicates(List<string> source)
        {
            List<string> returnList = new List<string>();

            foreach (string kw in source)
            {
                if (!returnList.Contains(kw))
                {
                    returnList.Add(kw);
                }
            }
            return returnList;
        }

        /// <summary>
        /// A null list means "no constraint". If one list is null the other is returned as is, the
        /// same instance and not a copy. If both are null the result is an empty list. Otherwise
        /// the result is the intersection in list2's order, for example list1 ["x","y"] and list2
        /// ["y","z","x"] give ["y","x"].
        /// </summary>
        private List<string> MergeObjectLists(List<string> list1, List<string> list2)
        {
            List<string> retList = new List<string>();

            if (list1 != null || list2 != null)
            {
                if (list1 == null)
                {
                    retList = list2;
                }
                else if (list2 == null)
                {
                    retList = list1;
                }
                else
                {
                    foreach (string kw in list2)
                    {
                        if (list1.Contains(kw))
                        {
                            retList.Add(kw);
                        }
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// Returns the ToGUID property if the item has one, otherwise the item's own GUID.
        /// </summary>
        private string GetGUID(IMItem item)
        {
            if (!item.Properties.KeyExists("ToGUID", MDE_NAMESPACE))
            {
                return item.GUID;
            }
            else
            {
                return (string)item.Properties["ToGUID", MDE_NAMESPACE];
            }
        }

        /// <summary>
        /// Takes date and type words out of kws and puts them in enhancedSearchWords, then finds
        /// items in DataStore by those words. The result is null when no such word was found, so
        /// MergeObjectLists treats it as no constraint. Callers depend on kws being changed in
        /// place; Search sends the remaining words to the SQL keyword search.
        /// </summary>
        private List<string> EnhancedSearch(List<string> kws, List<string> enhancedSearchWords)
        {
            enhancedSearchWords.Clear();

            // search for the date formats. e.g. 01.02.2009  
            List<DateTime> vDates = FormattedDateSearch(kws);

            // search for the week day and month keywords.
            int nFlags = 0;
            // search for the year number.
            List<int> vYears = new List<int>();
            // search for day number of the month.
            List<int> vDays = new List<int>();

            List<string> vMimeTypes = new List<string>();
            // One word can match in several groups. For example "12" counts as a day of the month,
            // and a display word can also be a month name. Any match moves the word out of kws.
            for (int nI = 0; nI < kws.Count; nI++)
            {
                string key = kws[nI];
                bool bFound = false;
                for (int nIndex = 0; nIndex < _days[0].Length; nIndex++)
                {
                    if (key.Equals(_days[0][nIndex], StringComparison.CurrentCultureIgnoreCase)
                        || key.Equals(_days[1][nIndex], StringComparison.CurrentCultureIgnoreCase))
                    {
                        // _days index 0 is Sunday, so "Monday" at index 1 sets bit 0x02, which is
                        // DayMon.
                        nFlags |= (1 << nIndex);
                        bFound = true;
                        break;
                    }
                }
                // Month name arrays have 13 entries, so stopping at Length-1 checks only the 12
                // named months; Month13 is never set here.
                for (int nIndex = 0; nIndex < _months[0].Length - 1; nIndex++)
                {
                    if (key.Equals(_months[0][nIndex], StringComparison.CurrentCultureIgnoreCase)
                        || key.Equals(_months[1][nIndex], StringComparison.CurrentCultureIgnoreCase))
                    {
                        nFlags |= ((int)NPSearchDate.MonthJan << nIndex);
                        bFound = true;
                        break;
                    }
                }

                // Only four-digit years from 1900 to 2100 count as years. Any number from 1 to 31
                // counts as a day of the month.
                bFound |= StoreSearchYear(vYears, key);
                bFound |= StoreSearchDayOfMonth(vDays, key);

                for (int nIndex = 0; nIndex < _ctInfos.Count; nIndex++)
                {
                    ILBContentTypeInfo ctInfo = (ILBContentTypeInfo)_ctInfos[nIndex];
                    string displayName = ctInfo.DisplayName;
                    string[] givenKeywords = displayName.Split(_kwSeparators);
                    foreach (string givenKeyword in givenKeywords)
                    {
                        // The inner break only leaves this type's display words. Later types are
                        // still checked, so a word shared by several types adds the mime types of
                        // each.
                        if (key.Equals(givenKeyword, StringComparison.CurrentCultureIgnoreCase))
                        {
                            string[] arMimeType = (string[])ctInfo.SupportedMimeTypes;
                            vMimeTypes.AddRange(arMimeType);
                            bFound = true;
                            break;
                        }
                    }
                }

                if (bFound)
                {
                    // Stepping nI back after RemoveAt keeps the next word from being skipped.
                    kws.RemoveAt(nI);
                    nI--;
                    enhancedSearchWords.Add(key);
                }
            } // for (int nI = 0; nI < kws.Count; nI++)

            List<string> vMResults = null;
            // Date criteria exist. The datastore query narrows results by type and year span, and
            // IsSearchDate then checks each item against every given criterion.
            if (0 < nFlags || 0 < vYears.Count || 0 < vDays.Count || 0 < vDates.Count)
            {
                vMResults = new List<string>();

                // An empty vMimeTypes means no type word was given; GetItems then adds a type
                // clause only when the list text GetGuidsForQuery returns is longer than two
                // characters.
                IMEnum kwResults = GetItems(vMimeTypes, vYears);
                int nCount = kwResults.Count;
              
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    IMItem mItem = (IMItem)kwResults[nIndex];

                    // Items without CreationDate are tested as DateTime.MinValue.
                    DateTime createdDate = DateTime.MinValue;
                    if (mItem.Properties.KeyExists("CreationDate", MDE_NAMESPACE))
                    {
                        createdDate = (DateTime)mItem.Properties["CreationDate", MDE_NAMESPACE];
                    }

                    string itemGUID = mItem.GUID;

                    // add result only if it is within the search time frame.
                    if (IsSearchDate(createdDate, nFlags, vYears, vDays, vDates) && itemGUID.Length > 0)
                    {
                        vMResults.Add(mItem.GUID);
                    }
                }
            } // if (0 < nFlags || 0 < vnYears.Count || 0 < vnDays.Count || 0 < vDates.Count)
            else if (0 < vMimeTypes.Count)
            {
                IMEnum kwResults = GetItems(vMimeTypes, null);
                vMResults = new List<string>();
                foreach (IMItem item in kwResults)
                {
                    vMResults.Add(item.GUID);
                }
            }

            return vMResults;
        }

        /// <summary>
        /// Finds runs of three date-like numbers in a row in kws and turns them into dates. For
        /// example, with DDMMYY, ["sun","01","02","2009"] gives 1 Feb 2009 and leaves kws as
        /// ["sun"].
        /// </summary>
        private List<DateTime> FormattedDateSearch(List<string> kws)
        {
            List<DateTime> vDates = new List<DateTime>();
            List<int> vnDateNumbers = new List<int>();
            int num = 0;

            foreach (string key in kws)
            {
                // A word that is not a number, or is out of every date range, is stored as 0 and
                // ends the current run. "0" itself is also treated as a break, since it is not
                // positive.
                if (Int32.TryParse(key, out num) && (IsNumberYear(num) || IsNumberMonth(num) || IsNumberDayOfMonth(num)))
                {
                    vnDateNumbers.Add(num);
                }
                else
                {
                    vnDateNumbers.Add(0);
                }
            }
            int nIdx = 0;
            for (int nI = 0; nI < vnDateNumbers.Count; nI++)
            {
                int n = vnDateNumbers[nI];
                // nIdx counts how many positive numbers in a row end at nI.
                if (n > 0)
                {
                    nIdx++;
                }
                else
                {
                    nIdx = 0;
                }
                int[] nNumbers = new int[3];
                if (3 == nIdx)
                {
                    for (int nJ = 0; nJ < 3; nJ++)
                    {
                        // Copies the last three numbers in their typed order: nNumbers[2] is the
                        // current one, nNumbers[0] is two words back.
                        nNumbers[3 - nJ - 1] = vnDateNumbers[nI - nJ];
                    }

                    DateTime dt = DateTime.Now;
                    // Tries the culture's order first, then every order in enum order. For
                    // example, with MMDDYY, [13,5,2009] fails because month 13 is over 12, and the
                    // DDMMYY fallback gives 13 May 2009.
                    bool bRet = SetSYSTEMTIME(_eShortDateOrder, nNumbers, out dt);
                    if (!bRet)
                    {
                        for (int nJ = 0; nJ < (int)NPShortDateOrder.COUNT; nJ++)
                        {
                            bRet = SetSYSTEMTIME((NPShortDateOrder)nJ, nNumbers, out dt);
                            if (bRet)
                            {
                                break;
                            }
                        }
                    }
                    if (bRet)
                    {
                        vDates.Add(dt);
                        for (int nJ = 0; nJ < 3; nJ++)
                        {
                            // Blanked here rather than removed, so the indexes used by the loop
                            // stay valid. They are removed after the loop.
                            kws[nI - nJ] = "";
                        }
                        nIdx = 0;
                    }
                    else
                    {
                        // Lowering to 2 makes a sliding window, so with a fourth number, numbers
                        // 2-4 are tried next.
                        nIdx--;
                    }
                }
            } // for (int nI = 0; nI < kws.Count; nI++)

            // Removes every empty entry. That includes the blanked date words and any empty
            // strings from consecutive separators in Search's split.
            for (int nI = 0; nI < kws.Count; nI++)
            {
                if (kws[nI] != null && kws[nI].Length <= 0)
                {
                    kws.RemoveAt(nI);
                    nI--;
                }
            }
            return vDates;
        }
        /// <summary>
        /// Gets keyword DB's path
        /// </summary>
        private string KeywordDbPath
        {
            get
            {
                if (m_strKeywordDbPath == null)
                {
                    // Built once on first use from the folder Init provided, so the database path
                    // cannot change after that.
                    m_strKeywordDbPath = System.IO.Path.Combine(m_strMSearchDataStorePath, "DataBase\\MDataStore.db3");
                }
                return m_strKeywordDbPath;
            }
        }
        /// <summary>
        /// Gets all distinct item guids from link table
        /// </summary>
        public List<string> ItemGUIDs
        {
            get
            {
                Array guidArray = SqliteDB.Execute("SELECT DISTINCT ToGUID FROM Link");
                List<string> guidList = new List<string>();
                foreach (string guid in guidArray)
                {
                    // Strips single quotes only at the start and end of each value.
                    guidList.Add(guid.Trim(new char[] { '\'' }));
                }
                return guidList;
            }
        }
        /// <summary>
        /// Gets an instance of DB connection.
        /// </summary>
        private NPDBSQLite3 SqliteDB
        {
            get
            {
                // Opened lazily on first use. After the setter closes it, the next read opens a
                // new connection.
                if (m_SqliteDB == null)
                {
                    m_SqliteDB = new NPDBSQLite3Class();
                    m_SqliteDB.Open(KeywordDbPath);
                }
                return m_SqliteDB;
            }
            // Any assignment, whatever its value, closes and clears the connection.
            set
            {
                if (m_SqliteDB != null)
                {
                    m_SqliteDB.Close();
                    m_SqliteDB = null;
                }
            }
        }
        /// <summary>
        /// Gets the query for getting suggestions list from database
        /// </summary>
        /// <param name="strSearchPhrase">Search string</param>
        /// <param name="nMaxSuggestions">Maximum number of suggestions</param>
        /// <returns></returns>
        private string GetSuggestionsQuery(string strSearchPhrase, int nMaxSuggestions)
        {
            // Prefix match on the lowercased, trimmed phrase, with ' doubled for SQL. For example
            // "O'Br" with limit 10 gives "...WHERE Keyword LIKE 'o''br%' ORDER BY Keyword ASC
            // LIMIT 10;". A type filter, if any, comes first, joined by AND.
            string query = string.Format("SELECT DISTINCT {0} FROM {1} WHERE ", "Keyword", "SearchKeyword");

            string strTypeFilter = GetTypeFilter();
            if (strTypeFilter != null && strTypeFilter.Length > 0)
            {
                query += strTypeFilter + " AND ";
            }

            query += String.Format("{0} LIKE '{1}%' ORDER BY Keyword ASC LIMIT {2};", "Keyword", strSearchPhrase.ToLower().Trim().Replace("'", "''"), nMaxSuggestions);

            return query;
        }
        /// <summary>
        /// Gets the query for finding the matching records for a certain keyword
        /// </summary>
        /// <param name="strKeyword">keyword</param>
        /// <returns></returns>
        private string GetKeywordQuery(string strKeyword)
        {
            // SELECT GUID FROM SearchKeyword WHERE Keyword like '%<keyword>%
            string query = string.Format("SELECT {0} FROM {1} WHERE ", "GUID", "SearchKeyword");
         

            string strTypeFilter = GetTypeFilter();
            if (strTypeFilter != null && strTypeFilter.Length > 0)
            {
                query += strTypeFilter + " AND ";
            }

            // Substring match with ' doubled and the case left as given. There is no semicolon
            // because this text is nested inside GetSearchQuery.
            query += String.Format("{0} LIKE '%{1}%'", "Keyword", strKeyword.Replace("'", "''"));
          
            return query;
        }

        /// <summary>
        /// Gets the query for simple search
        /// </summary>
        /// <param name="keywords"></param>
        /// <returns></returns>
        private string GetSearchQuery(List<string> keywords)
        {
            // SELECT DISTINCT ToGUID FROM Link WHERE FromGUID IN 
            //  (SELECT GUID FROM SearchKeyword WHERE Keyword like '%<keyword>%'
            //      UNION SELECT GUID FROM SearchKeyword WHERE Keyword like '%<keyword>%') AND ToGUID IN

            string mainQuery = null;
            string subQuery = null;
            string itemQuery = null;

            foreach (string kw in keywords)
            {
                subQuery = GetKeywordQuery(kw);   
               
                itemQuery = String.Format("{0} FROM {1} WHERE {2} IN ({3})", 
                    "ToGUID", "Link", "FromGUID", subQuery);

                if (mainQuery == null)
                {
                    mainQuery = string.Format("SELECT DISTINCT {0}", itemQuery);
                }
                else
                {//ToGUID
                    mainQuery += string.Format(" AND {0} IN (SELECT {1})", "ToGUID", itemQuery);
                }
            }
            return mainQuery;
        }

        private Array GetKeywordLinks(List<string> keywords)
        {
            // Returns null for no words, which ConvertToList passes on as null, meaning no
            // constraint.
            if (keywords == null || keywords.Count == 0)
            {
                return null;
            }

            Array linkList = SqliteDB.Execute(GetSearchQuery(keywords));

            return linkList;
        }
        /// <summary>
        /// A year is either 1900-2100 or 0-99. Month allows 13, and SetSYSTEMTIME later rejects
        /// anything over 12.
        /// </summary>
        private bool IsNumberYear(int num)
        {
            return IsNumber4DigitYear(num) || IsNumber2DigitYear(num);
        }
        private bool IsNumber4DigitYear(int num)
        {
            return ((1900 <= num) && (2100 >= num));
        }
        private bool IsNumber2DigitYear(int num)
        {
            return ((0 <= num) && (99 >= num));
        }
        private bool IsNumberMonth(int num)
        {
            return ((1 <= num) && (13 >= num));
        }
        private bool IsNumberDayOfMonth(int num)
        {
            return ((1 <= num) && (31 >= num));
        }

        /// <summary>
        /// Criteria of different kinds are ANDed, and values within one kind are ORed. For example
        /// "monday 2009" keeps items created on any Monday in 2009. With no criteria at all the
        /// result is false, not true.
        /// </summary>
        private bool IsSearchDate(DateTime dtDate, int nSearchFlags, List<int> vnYears, List<int> vnDays, List<DateTime> vdtDates)
        {
            if (0 < nSearchFlags || 0 < vnYears.Count || 0 < vnDays.Count || 0 < vdtDates.Count)
            {
                bool bRes = true;
                if (0 != (nSearchFlags & (int)NPSearchDate.DayMASK))
                {
                    bRes = (bRes && IsSearchWeekDay(dtDate, nSearchFlags));
                }
                if (0 != (nSearchFlags & (int)NPSearchDate.MonthMASK))
                {
                    bRes = (bRes && IsSearchMonth(dtDate, nSearchFlags));
                }
                if (0 < vnYears.Count)
                {
                    bRes = (bRes && IsSearchYear(dtDate, vnYears));
                }
                if (0 < vnDays.Count)
                {
                    bRes = (bRes && IsSearchMonthDay(dtDate, vnDays));
                }
                if (0 < vdtDates.Count)
                {
                    bRes = (bRes && IsSearchDate(dtDate, vdtDates));
                }
                return bRes;
            }

            return false;
        }
        private bool IsSearchDate(DateTime dtDate, List<DateTime> vdtDates)
        {
            // Drops the time of day, so any time on a searched day matches. The dates in vdtDates
            // are at midnight.
            DateTime dt = new DateTime(dtDate.Year, dtDate.Month, dtDate.Day);
            for (int nI = 0; nI < vdtDates.Count; nI++)
            {
                if (vdtDates[nI] == dt)
                {
                    return true;
                }
            }
            return false;
        }
        private bool IsSearchYear(DateTime dtDate, List<int> vnYears)
        {
            int Index = dtDate.Year;
            for (int nI = 0; nI < vnYears.Count; nI++)
            {
                if (vnYears[nI] == Index)
                {
                    return true;
                }
            }
            return false;
        }
        private bool IsSearchMonthDay(DateTime dtDate, List<int> vnDays)
        {
            int Index = dtDate.Day;
            for (int nI = 0; nI < vnDays.Count; nI++)
            {
                if (vnDays[nI] == Index)
                {
                    return true;
                }
            }
            return false;
        }
        private bool IsSearchWeekDay(DateTime dtDate, int nSearchFlags)
        {
            DayOfWeek dowDate = dtDate.DayOfWeek;
            switch (dowDate)
            {
                case DayOfWeek.Monday: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.DayMon));
                case DayOfWeek.Tuesday: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.DayTue));
                case DayOfWeek.Wednesday: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.DayWed));
                case DayOfWeek.Thursday: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.DayThu));
                case DayOfWeek.Friday: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.DayFri));
                case DayOfWeek.Saturday: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.DaySat));
                case DayOfWeek.Sunday: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.DaySun));
            }

            return false;
        }

        private bool IsSearchMonth(DateTime dtDate, int nSearchFlags)
        {
            int nMonth = dtDate.Month;
            switch (nMonth)
            {
                case 1: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.MonthJan));
                case 2: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.MonthFeb));
                case 3: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.MonthMar));
                case 4: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.MonthApr));
                case 5: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.MonthMay));
                case 6: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.MonthJun));
                case 7: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.MonthJul));
                case 8: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.MonthAug));
                case 9: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.MonthSep));
                case 10: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.MonthOct));
                case 11: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.MonthNov));
                case 12: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.MonthDec));
                case 13: 
                    return (0 < (nSearchFlags & (int)NPSearchDate.Month13));
            }

            return false;
        }

        /// <summary>
        /// Each helper checks its range and sets the out value to -1 on failure. SetSYSTEMTIME
        /// stops at the first failure because of the &amp;&amp; short-circuit.
        /// </summary>
        private bool SetSYSTEMTIME_Year(int nYear, out int year)
        {
            if (IsNumberYear(nYear))
            {
                year = nYear;
                return true;
            }
            year = -1;
            return false;
        }
        private bool SetSYSTEMTIME_Month(int nMonth, out int month)
        {
            if (IsNumberMonth(nMonth))
            {
                month = nMonth;
                return true;
            }
            month = -1;
            return false;
        }
        private bool SetSYSTEMTIME_DayOfMonth(int nDayOfMonth, out int day)
        {
            if (IsNumberDayOfMonth(nDayOfMonth))
            {
                day = nDayOfMonth;
                return true;
            }
            day = -1;
            return false;
        }

        private bool SetSYSTEMTIME(NPShortDateOrder eDateOrder, int[] nNumbers, out DateTime dt)
        {
            bool bRet = true;
            int year = -1, month = -1, day = -1;
            switch (eDateOrder)
            {
                case NPShortDateOrder.DDMMYY:
                    bRet = (bRet && SetSYSTEMTIME_DayOfMonth(nNumbers[0], out day));
                    bRet = (bRet && SetSYSTEMTIME_Month(nNumbers[1], out month));
                    bRet = (bRet && SetSYSTEMTIME_Year(nNumbers[2], out year));
                    break;
                case NPShortDateOrder.MMDDYY:
                    bRet = (bRet && SetSYSTEMTIME_Month(nNumbers[0], out month));
                    bRet = (bRet && SetSYSTEMTIME_DayOfMonth(nNumbers[1], out day));
                    bRet = (bRet && SetSYSTEMTIME_Year(nNumbers[2], out year));
                    break;
                case NPShortDateOrder.YYMMDD:
                    bRet = (bRet && SetSYSTEMTIME_Year(nNumbers[0], out year));
                    bRet = (bRet && SetSYSTEMTIME_Month(nNumbers[1], out month));
                    bRet = (bRet && SetSYSTEMTIME_DayOfMonth(nNumbers[2], out day));
                    break;
                default:
                    bRet = false;
                    break;
            }
            // The month and day helpers allow 13 and 31, so this also rejects month 13, dates such
            // as 31 April, and year 0.
            if (bRet && (year < 1 || month > 12 || day > DateTime.DaysInMonth(year, month)))
            {
                bRet = false;
            }
            if (bRet)
            {
                dt = new DateTime(year, month, day);
            }
            else
            {
                dt = DateTime.MinValue;
            }
            return bRet;
        }

        private bool StoreSearchYear(List<int> years, string strWord)
        {
            int num = 0;
            // Only four-digit years count here. Two-digit numbers only count inside a three-number
            // date.
            if (Int32.TryParse(strWord, out num) && IsNumber4DigitYear(num))
            {
                years.Add(num);
                return true;
            }

            return false;
        }
        private bool StoreSearchDayOfMonth(List<int> days, string strWord)
        {
            int num = 0;
            if (Int32.TryParse(strWord, out num) && IsNumberDayOfMonth(num))
            {
                days.Add(num);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Queries DataStore for GUID and CreationDate within the span from 1 January of the
        /// smallest year to 23:59:59.999 on 31 December of the largest. For example years
        /// [2008,2010] also return 2009 items, which IsSearchYear later drops. With no years the
        /// span is MinValue to MaxValue.
        /// </summary>
        private IMEnum GetItems(List<string> mimeTypes, List<int> years)
        {
            // Get the max and min years param! And query for them
            int nMinYear = 9999, nMaxYear = 0;
            if (null != years)
            {
                for (int nI = 0; nI < years.Count; nI++)
                {
                    int nYear = years[nI];
                    nMinYear = Math.Min(nMinYear, nYear);
                    nMaxYear = Math.Max(nMaxYear, nYear);
                }
            }
            DateTime dtMin = DateTime.MinValue;
            // 9999 and 0 are the starting values, left unchanged when years is null or empty.
            if (9999 != nMinYear)
            {
                dtMin = new DateTime(nMinYear, 1, 1);
            }
            DateTime dtMax = DateTime.MaxValue;
            if (0 != nMaxYear)
            {
                dtMax = new DateTime(nMaxYear, 12, 31, 23, 59, 59, 999);
            }

            // Get the IN syntax for GUIDs
            string itemPropGuid = Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.GetGuidsForQuery(mimeTypes);
            string query = "";
            if (itemPropGuid.Length > 2)
            {
                query = query + "Item.ItemType IN " + itemPropGuid + " AND ";
            }
            // CreationDate is compared as an OLE Automation date number. The "r" format with the
            // invariant culture (CreateSpecificCulture("")) writes it with a '.' decimal point and
            // full precision.
            query = query + "Item.CreationDate>=" + dtMin.ToOADate().ToString("r",CultureInfo.CreateSpecificCulture(""))
                + " AND Item.CreationDate<=" + dtMax.ToOADate().ToString("r",CultureInfo.CreateSpecificCulture(""));
      
            IMEnum mItems = DataStore.Get("Item.GUID, Item.CreationDate", query, "");
            return mItems;
        }

        /// <summary>
        /// Returns text such as "SearchKeyword.Type IN (0,2,5)" when some types are excluded. It
        /// returns null while all 14 are included, and both query builders then leave the type
        /// clause out.
        /// </summary>
        private string GetTypeFilter()
        {
            if (_includeTypes.Count != CONTENT_TYPE_COUNT)
            {
                StringBuilder queryTypeFilter = new StringBuilder();
                queryTypeFilter.Append("SearchKeyword");
                queryTypeFilter.Append(".");
                queryTypeFilter.Append("Type");
                queryTypeFilter.Append(" IN (");

                bool firstItem = true;
                foreach (int item in _includeTypes)
                {
                    if (firstItem)
                    {
                        firstItem = false;
                    }
                    else
                    {
                        queryTypeFilter.Append(",");
                    }

                    queryTypeFilter.Append(item);
                }
                queryTypeFilter.Append(")");
                return queryTypeFilter.ToString();
            }
            return null;
        }

        /// <summary>
        /// Puts the type filter in front of query and joins them with AND. The query is returned
        /// unchanged when no type is excluded.
        /// </summary>
        private string AppendTypeFiltering(string query)
        {
            if (_includeTypes.Count != CONTENT_TYPE_COUNT)
            {
                string typeFilter = GetTypeFilter();

                if (query.Length > 0)
                {
                    typeFilter += " AND ";
                    typeFilter += query;
                }
                return typeFilter;
            }
            return query;
        }

        /// <summary>
        /// Keeps earlier suggestions that begin with search, ignoring case in the current culture.
        /// </summary>
        private List<string> FilterPrevSearch(string search, List<string> prev)
        {
            List<string> refined = new List<string>();
            foreach (string kw in prev)
            {
                if (kw.StartsWith(search, StringComparison.CurrentCultureIgnoreCase))
                {
                    refined.Add(kw);
                }
            }
            return refined;
        }

        /// <summary>
        /// Adds every day name, month name (the 12 named ones) and content-type display word that
        /// begins with search, ignoring case. The Length checks keep Substring in range. An empty
        /// search would match every name. Matches are appended to result, which is also returned.
        /// </summary>
        private List<string> AddEnhancedSuggestion(string search, List<string> result)
        {
            // search for week days
            for (int nIndex = 0; nIndex < _days[0].Length; nIndex++)
            {
                string short_day_name = _days[0][nIndex], long_day_name = _days[1][nIndex];

                if (short_day_name.Length >= search.Length)
                {
                    if (search.Equals(short_day_name.Substring(0, search.Length), StringComparison.CurrentCultureIgnoreCase))
                    {
                        result.Add(short_day_name);
                    }
                }

                if (long_day_name.Length >= search.Length)
                {
                    if (search.Equals(long_day_name.Substring(0, search.Length), StringComparison.CurrentCultureIgnoreCase))
                    {
                        result.Add(long_day_name);
                    }
                }
            }

            // search for months
            for (int nIndex = 0; nIndex < _months[0].Length - 1; nIndex++)
            {
                string short_month_name = _months[0][nIndex], long_month_name = _months[1][nIndex];

                if (short_month_name.Length >= search.Length)
                {
                    if (search.Equals(short_month_name.Substring(0, search.Length), StringComparison.CurrentCultureIgnoreCase))
                    {
                        result.Add(short_month_name);
                    }
                }

                if (long_month_name.Length >= search.Length)
                {
                    if (search.Equals(long_month_name.Substring(0, search.Length), StringComparison.CurrentCultureIgnoreCase))
                    {
                        result.Add(long_month_name);
                    }
                }
            }

            for (int i = 0; i < _ctInfos.Count; i++)
            {
                ILBContentTypeInfo ctInfo = (ILBContentTypeInfo)_ctInfos[i];

                string displayName = ctInfo.DisplayName;
                string[] givenKeywords = displayName.Split(_kwSeparators);
                foreach (string givenKeyword in givenKeywords)
                {
                    if (givenKeyword.Length >= search.Length)
                    {
                        if (search.Equals(givenKeyword.Substring(0, search.Length), StringComparison.CurrentCultureIgnoreCase))
                        {
                            result.Add(givenKeyword);
                        }
                    }
                }
            }

            return result;
        }

        // Static separator characters:
        private static char[] _kwSeparators = new char[] { 
            Convert.ToChar(" "), Convert.ToChar("!"), Convert.ToChar("£"), Convert.ToChar("$"), Convert.ToChar("%"), Convert.ToChar("^"), Convert.ToChar("&"), 
            Convert.ToChar("*"), Convert.ToChar("("), Convert.ToChar(")"), Convert.ToChar("+"), Convert.ToChar("="), Convert.ToChar("-"), Convert.ToChar("{"), 
            Convert.ToChar("}"), Convert.ToChar("@"), Convert.ToChar("~"), Convert.ToChar(":"), Convert.ToChar(";"), Convert.ToChar("¬"), Convert.ToChar("#"),
            Convert.ToChar("["), Convert.ToChar("]"), Convert.ToChar(","), Convert.ToChar("."), Convert.ToChar("/"), Convert.ToChar("?"), Convert.ToChar("<"), 
            Convert.ToChar(">"), Convert.ToChar("\\"), Convert.ToChar("|"), Convert.ToChar("`"), Convert.ToChar("'"), Convert.ToChar("\n"), Convert.ToChar("\r"),
            Convert.ToChar("\""), Convert.ToChar("\u2029"), Convert.ToChar("\u2028")};
      
        private static bool SearchContainsSeperator(string strSearchPhrase)
        {
            foreach (char seperator in NPKeywordManager._kwSeparators)
            {
                if (strSearchPhrase.Contains(Convert.ToString(seperator)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null array gives null, which MergeObjectLists reads as no constraint. Each value is
        /// trimmed, lowercased and has every single quote removed, and duplicates after that change
        /// are dropped.
        /// </summary>
        private static List<string> ConvertToList(Array array)
        {
            List<string> strList = null;
            if (array != null)
            {
                strList = new List<string>();
                foreach (string link in array)
                {
                    string trimmedLink = link.Trim().ToLower().Replace("'", "");
                    if (!strList.Contains(trimmedLink))
                    {
                        strList.Add(trimmedLink);
                    }
                }
            }
            return strList;
        }

        /// <summary>
        /// Example "beach 2009": "2009" goes to enhancedSearchWords, and enhancedResults holds
        /// items created in 2009. objLists[0] is items with a keyword containing "beach";
        /// objLists[1] is items with a keyword containing "2009". The result is (created in 2009
        /// and beach) plus (beach and keyword 2009), without duplicates.
        /// </summary>
        public List<string> Search(string keywords)
        {
            List<string> results = new List<string>();

            List<string> kwList = new List<string>();
            kwList.AddRange(keywords.Split(_kwSeparators));

            List<string> enhancedSearchWords = new List<string>();

            List<string> enhancedResults = EnhancedSearch(kwList, enhancedSearchWords);

            List<List<string>> objLists = new List<List<string>>();

            // objLists[0] is null when EnhancedSearch took every word, so it does not limit the
            // merges below.
            objLists.Add(ConvertToList(GetKeywordLinks(kwList)));

            objLists.Add(ConvertToList(GetKeywordLinks(enhancedSearchWords)));
        
            results = MergeObjectLists(enhancedResults, objLists[0]);

            if (objLists[1] != null && objLists[1].Count > 0)
            {
                // Items carrying the date or type word as a literal keyword are added too, but
                // only those that also match every plain word when there are plain words.
                results.AddRange(MergeObjectLists(objLists[0], objLists[1]));
            }

            results =  RemoveDuplicates(results);

            return results;         
        }

        public List<int> ExcludeTypes
        {
            get
            {
                return _excludeTypes;
            }
            set
            {
                _excludeTypes = value;

                // Rebuilds the include list as 0..13 minus the assigned codes. The type filter in
                // later SQL queries reads only _includeTypes.
                _includeTypes.Clear();

                for (int nIndex = 0; nIndex < CONTENT_TYPE_COUNT; nIndex++)
                {
                    if (!_excludeTypes.Contains(nIndex))  // there is no way to difference between LBCopy(51) and LBOriginal(1) at db level...
                    {
                        _includeTypes.Add(nIndex);
                    }
                }

            }
        }


        #region INPKeywordManager methods

        public void ItemAdded(IMItem item)
        {
            // Get keywords from CT
            IMEnum ctKeywords = GetItemKeywordsFromCT(item);
            // No keyword records or links are written for an item without keywords.
            if (ctKeywords.Count > 0)
            {
                // Create item and link representations
                IMEnum newKeywords = AddKeywords(ctKeywords, item.GUID);
                if (null != newKeywords)
                {
                    if (newKeywords.Count > 0)
                    {
                        // Write to datastore
                        SearchDS.Add(newKeywords, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Keywords are compared by keyword text plus Type. Removed and common keywords come from
        /// the datastore side, so they carry the GUIDs used in the Link queries.
        /// </summary>
        public void ItemUpdated(IMItem item)
        {
            // Get keywords from CT
            IMEnum ctKeywords = GetItemKeywordsFromCT(item);
            IMEnum dsKeywords = GetItemKeywordsFromDS(item);

            // Compare the enums and build added, removed and common sets
            IMEnum added = GetAddedKeywords(dsKeywords, ctKeywords);
            IMEnum removed = GetRemovedKeywords(dsKeywords, ctKeywords);
            IMEnum common = GetEqualKeywords(dsKeywords, ctKeywords);

            // Links are deleted before RemovedKeywordItems counts what is left, so this item's own
            // links are not counted. Keywords left with no links are then deleted as well.
            IMEnum deleteKwLinks = RemovedKeywordLinks(item, removed);
            if (null != deleteKwLinks)
            {
                // Remove these links from the datastore
                SearchDS.Delete(deleteKwLinks);
            }

            IMEnum zeroKws = RemovedKeywordItems(item, removed);
            if (null != zeroKws)
            {
                // If there are 0 counts - remove these keywords from the datastore
                SearchDS.Delete(zeroKws);
            }

            // Add new kws for this item
            IMEnum newKws = AddKeywords(added, item.GUID);
            if (null != newKws)
            {
                // Write added keywords to datastore
                SearchDS.Add(newKws, 0);
            }

            // Update existing keywords with new changed times.                
            IMEnum kwsForUpdate = UpdateKWLinks(common, item.GUID);   
            if (null != kwsForUpdate)
            {
                if (kwsForUpdate.Count > 0)
                {
                    // Write updated keywords to datastore
                    SearchDS.Update(kwsForUpdate, 0);
                }
            }
        }

        /// <summary>
        /// Loads the Link rows from the given keywords to this item and gives them all one
        /// LastModifiedDate, taken once. It returns null when there is nothing to update.
        /// </summary>
        private IMEnum UpdateKWLinks(IMEnum updateKws, string itemGUID)
        {
            IMEnum kws = null;
            if (null != updateKws)
            {
                if (updateKws.Count > 0)
                {
                    string query = "(Link.FromGUID IN " + Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.GetGuidsForQuery(updateKws) + " AND Link.ToGUID = \"" + itemGUID + "\" )";
                    IMEnum kwLinks = SearchDS.Get("Link", query, "");
                    if (null != kwLinks)
                    {
                        if (kwLinks.Count > 0)
                        {
                            DateTime chngTime = DateTime.Now;
                            foreach (IMItem link in kwLinks)
                            {
                                link.Changed = false;
                                link.Properties["LastModifiedDate", MDE_NAMESPACE] = chngTime;
                            }
                            kws = kwLinks;
                        }
                    }
                }
            }
            return kws;
        }

        /// <summary>
        /// Deletes all Link rows pointing to the item, then deletes each keyword those links came
        /// from that no longer has any link. Example: the item links to keywords A and B, and B is
        /// also linked to another item. After the links are deleted, the grouped count returns only
        /// B, so only A is deleted. Nothing happens before Init has set the search store.
        /// </summary>
        public void ItemDeleted(IMItem item)
        {
            if (null != SearchDS)
            {
                // Get KW links for this item.
                StringBuilder query = new StringBuilder("Link.ToGUID = \"" + item.GUID + "\"");
                IMEnum kwLinks = SearchDS.Get("Link", query.ToString(), "");
                if (null != kwLinks)
                {
                    if (kwLinks.Count > 0)
                    {
                        query = new StringBuilder("Link.FromGUID IN (");
                        // Doubles as a duplicate filter for the IN list and as a record of which
                        // keywords still have links. False means no link has been seen yet.
                        Dictionary<string, bool> kwCheck = new Dictionary<string, bool>();
                        foreach (IMItem kwLink in kwLinks)
                        {
                            string kwGUID = (string)kwLink.Properties["FromGUID", MDE_NAMESPACE];
                            if (!kwCheck.ContainsKey(kwGUID))
                            {
                                kwCheck.Add(kwGUID, false);
                                query.Append('\"');
                                query.Append(kwGUID);
                                query.Append("\",");
                            }
                        }
                        // Removes the trailing comma, so the clause reads Link.FromGUID IN
                        // ("g1","g2").
                        if (query[query.Length - 1] == ',')
                        {
                            query.Remove(query.Length - 1, 1);
                        }
                        query.Append(')');
                        // Remove these links from the datastore
                        SearchDS.Delete(kwLinks);

                        NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Normal,"SearchController - delete: {0} keyword links deleted.",kwLinks.Count);

                        // Get count of item links for the keywords associated with this item.
                        string properties = "Link.FromGUID, COUNT(Link.ToGUID)";
                        string clause = "GROUP BY Link.FromGUID";
                        IMEnum kwItemCount = SearchDS.Get(properties, query.ToString(), clause);
                        foreach (IMEnumProperty result in kwItemCount)
                        {
                            string kwGUID = (string)result["FromGUID", MDE_NAMESPACE];
                            // Any keyword that shows up in the grouped result is taken as still
                            // linked, whatever its count value.
                            if (kwCheck.ContainsKey(kwGUID))
                            {
                                kwCheck[kwGUID] = true;
                            }
                        }
                        // Remove kws with count =< 0 from the datastore
                        // NOTE: Given the latest schema changes this shouldn't need to be done but
                        //       sometimes there are keys that remain in the datastore with no links.
                        IMEnum zeroKws = new MEnumClass();
                        foreach (KeyValuePair<string, bool> kvp in kwCheck)
                        {
                            if (kvp.Value == false)
                            {
                                // Only the GUID is set on this item; that is what identifies the
                                // keyword for Delete.
                                IMItem kw = new MItemClass();
                                kw.GUID = kvp.Key;
                                zeroKws.Add(kw);
                            }
                        }
                        SearchDS.Delete(zeroKws);

                        NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Normal,"SearchController - delete: {0} keywords deleted.",zeroKws.Count);  
                    }
                }
            }
        }

        public void UpdateItems(DateTime itemsNewerThan)
        {

        }

        #endregion

        /// <summary>
        /// Returns null when kws is null or empty. Otherwise it returns one enum mixing new
        /// SearchKeyword items with Link items, so the caller can write both in one Add call.
        /// </summary>
        private IMEnum AddKeywords(IMEnum kws, string toGUID)
        {
            IMEnum keywords = null;

            // Check there are keywords for this GUID! MetadataDataStore can return null / enums....
            if (null != kws)
            {
                if (kws.Count > 0)
                {
                    // Create keywords container
                    keywords = new MEnumClass();

                    // Query the datastore to see if the keywords already exist.
                    IMEnum existingKWs = GetExistingKWs(kws);
                    // The existing-keyword query matches on text only. Type is matched in memory
                    // through the keyword+type key.
                    if (null != existingKWs && existingKWs.Count > 0)
                    {
                        AddNewKWsAndLinkToExistinctOnes(kws, toGUID, keywords, existingKWs);
                    }
                    else
                    {
                        AddAllKWAsNewKWs(kws, keywords, toGUID);
                    }
                }
            }
            return keywords;
        }

        /// <summary>
        /// Keys are keyword text joined with Type, for example "beach" and 3 give "beach3".
        /// Keywords already stored get only a new link. New ones get a fresh GUID and SchemaType
        /// and are added along with their link. The incoming keyword items are changed in place and
        /// stored as they are.
        /// </summary>
        private void AddNewKWsAndLinkToExistinctOnes(IMEnum kws, string toGUID, IMEnum newKeywords, IMEnum existingKWs)
        {
            // Create a mimimal record of the existing kws to make lookup
            // faster

            // Format of the hashtable
            // key = keyword+type
            // value = guid
            Dictionary<string, IMItem> existingKwsInfo = new Dictionary<string, IMItem>();

            foreach (IMItem existingKW in existingKWs)
            {
                string kwKey = (string)existingKW.Properties["Keyword", SEARCH_NAMESPACE] + MDataStoreUtils.GetIntPropertyWithCheck(existingKW, "Type", SEARCH_NAMESPACE);

                // Joining a string with an int? never gives null, so only the length test takes
                // effect. Entries with neither text nor type are skipped.
                if (kwKey != null && kwKey.Length > 0)
                {
                    if (!existingKwsInfo.ContainsKey(kwKey))
                    {
                        existingKwsInfo.Add(kwKey, existingKW);
                    }

                }
            }

            // Go thru the kws given to find if the GUID exists
            foreach (IMItem kw in kws)
            {
                string keywordExistingGuid = null;
                string key = MDataStoreUtils.GetStringPropertyWithCheck(kw, "Keyword", SEARCH_NAMESPACE);
                key += MDataStoreUtils.GetIntPropertyWithCheck(kw, "Type", SEARCH_NAMESPACE);

                if (existingKwsInfo.ContainsKey(key))
                {
                    keywordExistingGuid = existingKwsInfo[key].GUID;
                    // This keyword exists have a link created to it. 
                    newKeywords.Add(MDataStoreUtils.CreateLink(keywordExistingGuid, toGUID));
                }
                else
                {
                    // Create the keyword GUID
                    kw.GUID = MDataStoreUtils.NewGUID();

                    // Add the schematype property to Keyword
                    kw.SchemaType = "SearchKeyword";

                    // Add keyword to array
                    newKeywords.Add(kw);

                    // Create a link between the Photo and keyword                    
                    newKeywords.Add(MDataStoreUtils.CreateLink(kw.GUID, toGUID));

                    // Recording the new keyword makes a repeat of it later in kws link to the same
                    // new GUID instead of creating a second record.
                    existingKwsInfo.Add(key, kw);
                }
            }

        }

        /// <summary>
        /// Same keyword+type keys as above. The first occurrence becomes a new keyword record with
        /// its link; later repeats only add a link to that record's GUID.
        /// </summary>
        private void AddAllKWAsNewKWs(IMEnum kws, IMEnum newKeywords, string toGUID)
        {
            Dictionary<string, IMItem> kwsCheck = new Dictionary<string,IMItem>();
            foreach (IMItem kw in kws)
            {
                string key = (string)kw.Properties["Keyword", SEARCH_NAMESPACE] + MDataStoreUtils.GetIntPropertyWithCheck(kw, "Type", SEARCH_NAMESPACE);

                if (!kwsCheck.ContainsKey(key))
                {
                    // Create the keyword GUID
                    kw.GUID = MDataStoreUtils.NewGUID();

                    // Add the schematype property to Keyword
                    kw.SchemaType = "SearchKeyword";

                    // Add keyword to array
                    newKeywords.Add(kw);
                    // Create a link between the Photo and keyword
                    newKeywords.Add(MDataStoreUtils.CreateLink(kw.GUID, toGUID));
                    kwsCheck.Add(key, kw);
                }
                else
                {
                    // Just need to link to the keyword already created.
                    newKeywords.Add(MDataStoreUtils.CreateLink(kwsCheck[key].GUID, toGUID));
                }
            }
        }

        /// <summary>
        /// Builds "SearchKeyword.Keyword IN (...)" from the Keyword property of each incoming item,
        /// so all candidates are fetched in one query.
        /// </summary>
        private IMEnum GetExistingKWs(IMEnum kws)
        {
            StringBuilder kwQueryClause = new StringBuilder("SearchKeyword.Keyword IN (");
            kwQueryClause.Append(MDataStoreUtils.GetItemPropertiesForInQuery(kws, "Keyword", SEARCH_NAMESPACE));
            kwQueryClause.Append(')');
            return SearchDS.Get("SearchKeyword", kwQueryClause.ToString(), "");
        }

        private IMItem CreateKeywordItem(IMItem ctKeyword)
        {
            MItem kwItem = new MItemClass();

            // Create the keyword GUID
            kwItem.GUID = MDataStoreUtils.NewGUID();

            // Add the schematype property to Keyword
            kwItem.SchemaType = "SearchKeyword";

            // Extract the keyword info from the CTKeyword item
            kwItem.Properties["Keyword", SEARCH_NAMESPACE] = MDataStoreUtils.GetStringPropertyWithCheck(ctKeyword, "Keyword", SEARCH_NAMESPACE);
            kwItem.Properties["Type", SEARCH_NAMESPACE] = MDataStoreUtils.GetIntPropertyWithCheck(ctKeyword, "Type", SEARCH_NAMESPACE);

            return kwItem;
        }

        /// <summary>
        /// Added means present in the new set but not in the old; removed means the reverse.
        /// Example: old {beach, sun}, new {sun, sea} gives added {sea} and removed {beach}, all
        /// with the same Type.
        /// </summary>
        private IMEnum GetAddedKeywords(IMEnum oldEnum, IMEnum newEnum)
        {
            return MissingKws(newEnum, oldEnum);
        }

        private IMEnum GetRemovedKeywords(IMEnum oldEnum, IMEnum newEnum)
        {
            return MissingKws(oldEnum, newEnum);
        }

        /// <summary>
        /// The order matters: EqualKws returns items from its first argument, which here is the
        /// stored keywords and their GUIDs.
        /// </summary>
        private IMEnum GetEqualKeywords(IMEnum oldKws, IMEnum newKws)
        {
            return EqualKws(oldKws, newKws);
        }

        /// <summary>
        /// kws must not be null. Returns null when kws is empty; otherwise it returns the Link rows
        /// from those keyword GUIDs to this item.
        /// </summary>
        private IMEnum RemovedKeywordLinks(IMItem item, IMEnum kws)
        {
            IMEnum kwLinks = null;
            if (kws.Count > 0)
            {
                string keyQueryClause = "Link.FromGUID in " + MDataStoreUtils.GetGuidsForQuery(kws) +
                                    " AND Link.ToGUID = \"" + item.GUID + "\"";

                kwLinks = SearchDS.Get("Link", keyQueryClause, "");
            }
            return kwLinks;
        }

        /// <summary>
        /// Counts the links left for each removed keyword, grouped by FromGUID. A keyword missing
        /// from the result or with a count of 0 or less is returned for deletion. The result is
        /// null when none qualifies or kws is empty.
        /// </summary>
        private IMEnum RemovedKeywordItems(IMItem item, IMEnum kws)
        {
            IMEnum zeroKws = null;
            if (kws.Count > 0)
            {
                // Find out if the there are another items using this keyword
                string properties = "Link.FromGUID, COUNT(Link.ToGUID)";

                string keyQueryClause = "Link.FromGUID IN " + MDataStoreUtils.GetGuidsForQuery(kws);

                string clause = "GROUP BY Link.FromGUID";

                IMEnum kwCountsEnum = SearchDS.Get(properties, keyQueryClause, clause);
                Dictionary<string, int> kwCountsDict = new Dictionary<string, int>();

                // Transfer the results to our dictionary!
                foreach (IMEnumProperty result in kwCountsEnum)
                {
                    string kwGUID = (string)result["FromGUID", MDE_NAMESPACE];
                    int count = Convert.ToInt32(result["COUNT(Link.ToGUID)", MDE_NAMESPACE]);
                    kwCountsDict.Add(kwGUID, count);
                }

                // An empty grouped result means no removed keyword has a link left, so all of them
                // are returned.
                if (kwCountsDict.Count <= 0)
                {
                    if (null == zeroKws)
                    {
                        zeroKws = new MEnumClass();
                    }
                    zeroKws.AddAll((MEnum)kws);
                }
                else
                {
                    foreach (IMItem kw in kws)
                    {
                        bool bNoLinksLeft = (!kwCountsDict.ContainsKey(kw.GUID) || (kwCountsDict[kw.GUID] <= 0));
                        if (bNoLinksLeft)
                        {
                            if (null == zeroKws)
                            {
                                zeroKws = new MEnumClass();
                            }
                            zeroKws.Add(kw);
                        }
                    }
                }
            }
            return zeroKws;
        }

        /// <summary>
        /// Returns an empty enum when no content type object exists for the item's ItemType.
        /// </summary>
        private IMEnum GetItemKeywordsFromCT(IMItem item)
        {
            // Get the CT
            IMEnum kws = new MEnumClass();

            // Reuse the CTs.. 
            string mimetype = (string)item.Properties["ItemType", MDE_NAMESPACE];
            INPContentType ct = null;
            if (_ctCache.ContainsKey(mimetype))
            {
                ct = _ctCache[mimetype];
            }
            else
            {
                ct = (INPContentType)CTFactory.CreateBasedOnMimeType(mimetype);
                _ctCache.Add(mimetype, ct);
            }

            if (null != ct)
            {
               
                // The cached object is reused across items. It is attached to the item only while
                // Keywords is read, then unloaded and cleared, so it does not keep this item or
                // its thumbnail.
                ct.MItem = item;
                //Get the keywords
                kws = (IMEnum)ct.Keywords;
                // Release the unmanged resources
                ct.ForceUnload();
               
                ct.MItem = null;                
                ct.Thumbnail = null;
            }
            return kws;
        }

        /// <summary>
        /// Runs two queries: first the FromGUIDs of the item's links, then the SearchKeyword
        /// records with those GUIDs. It returns null when the item has no links.
        /// </summary>
        private IMEnum GetItemKeywordsFromDS(IMItem item)
        {
            IMEnum enumItems = null;

            string properties = "Link.FromGUID";

            string keyQueryClause = "Link.ToGUID = \"" + item.GUID + "\"";

            IMEnum kwLinks = SearchDS.Get(properties, keyQueryClause, "");
            if (null != kwLinks)
            {
                if (kwLinks.Count > 0)
                {
                    keyQueryClause = "SearchKeyword.GUID in (";
                    keyQueryClause +=  MDataStoreUtils.GetItemPropertiesForInQuery(kwLinks, "FromGUID", MDE_NAMESPACE);
                    keyQueryClause += ")";
                    enumItems = SearchDS.Get("SearchKeyword", keyQueryClause, "");
                }
            }
            return enumItems;
        }

        /// <summary>
        /// Returns the items in compareTo whose keyword+type key is not in compare. A null
        /// compareTo gives an empty enum; a null or empty compare gives all of compareTo. The
        /// returned enum is never null.
        /// </summary>
        private IMEnum MissingKws(IMEnum compareTo, IMEnum compare)
        {
            IMEnum kws = new MEnumClass();
            if (null != compareTo)
            {
                if (null == compare || compare.Count <= 0)
                {
                    kws.AddAll((MEnum)compareTo);
                }
                else
                {
                    // Format of hashtable 
                    // key = keyword+type
                    // value = kw item
                    Dictionary<string, IMItem> hashKw = new Dictionary<string, IMItem>();

                    foreach (IMItem kw in compare)
                    {
                        int? kwType = MDataStoreUtils.GetIntPropertyWithCheck(kw, "Type", SEARCH_NAMESPACE);
                        string keyword = MDataStoreUtils.GetStringPropertyWithCheck(kw, "Keyword", SEARCH_NAMESPACE);
                        string kwKey = keyword + kwType;
                        if (!hashKw.ContainsKey(kwKey))
                        {
                            hashKw.Add(kwKey, kw);
                        }
                    }

                    foreach (IMItem kw in compareTo)
                    {
                        int? kwType = MDataStoreUtils.GetIntPropertyWithCheck(kw, "Type", SEARCH_NAMESPACE);
                        string keyword = MDataStoreUtils.GetStringPropertyWithCheck(kw, "Keyword", SEARCH_NAMESPACE);
                        string kwKey = keyword + kwType;

                        if (!hashKw.ContainsKey(kwKey))
                        {
                            kws.Add(kw);
                        }
                    }
                }
            }
            return kws;
        }

        /// <summary>
        /// Returns the items of kws1 whose keyword+type key also occurs in kws2, once for each
        /// match in kws2. If either side is null or empty, the result is empty.
        /// </summary>
        private IMEnum EqualKws(IMEnum kws1, IMEnum kws2)
        {
            IMEnum kws = new MEnumClass();
            
            if (null != kws1 && kws1.Count > 0 && null != kws2 && kws2.Count > 0)
            {
                // Format of hashtable 
                // key = keyword+type
                // value = kw item
                Dictionary<string, IMItem> hashKw = new Dictionary<string, IMItem>();
                
                foreach (IMItem kw in kws1)
                {
                    int? kwType = MDataStoreUtils.GetIntPropertyWithCheck(kw, "Type", SEARCH_NAMESPACE);
                    string keyword = MDataStoreUtils.GetStringPropertyWithCheck(kw, "Keyword", SEARCH_NAMESPACE);

                    string kwKey = keyword + kwType;
                    if (!hashKw.ContainsKey(kwKey))
                    {
                        hashKw.Add(kwKey, kw);
                    }
                }
               
                foreach (IMItem kw in kws2)
                {
                    int? kwType = MDataStoreUtils.GetIntPropertyWithCheck(kw, "Type", SEARCH_NAMESPACE);
                    string keyword = MDataStoreUtils.GetStringPropertyWithCheck(kw, "Keyword", SEARCH_NAMESPACE);
                   
                    string kwKey = keyword + kwType;

                    if (hashKw.ContainsKey(kwKey))
                    {
                        kws.Add(hashKw[kwKey]);
                    }
                }
            }
            return kws;
        }

        private bool IsSameKW(IMItem k1, IMItem k2)
        {
            int? k1Type = MDataStoreUtils.GetIntPropertyWithCheck(k1, "Type", SEARCH_NAMESPACE);
            int? k2Type = MDataStoreUtils.GetIntPropertyWithCheck(k2, "Type", SEARCH_NAMESPACE);
            string k1Keyword = MDataStoreUtils.GetStringPropertyWithCheck(k1, "Keyword", SEARCH_NAMESPACE);
            string k2Keyword = MDataStoreUtils.GetStringPropertyWithCheck(k2, "Keyword", SEARCH_NAMESPACE);

            // Both Type and Keyword must match. Keyword is compared with case-sensitive string
            // equality.
            return (k1Type == k2Type && k1Keyword == k2Keyword);
        }

        #region INotifyPropertyChanged methods

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region INPKeywordSearch methods async

        public event GetSuggestionListCompletedEventHandler GetSuggestionListCompleted;

        /// <summary>
        /// taskId is the key for both cancellation and completion. An id still in use throws
        /// ArgumentException. The AsyncOperation captures the caller's synchronization context, so
        /// the completed event is raised there and not on the worker thread.
        /// </summary>
        public void GetSuggestionListAsync(string search, int maxResults, object taskId)
        {
            AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(taskId);
            lock (userStateToLifetime.SyncRoot)
            {
                if (userStateToLifetime.Contains(taskId))
                {
                    throw new ArgumentException("Task ID parameter must be unique", "taskId");
                }

                userStateToLifetime[taskId] = asyncOp;
            }

            WorkerEventHandler workerDelegate = new WorkerEventHandler(GetSuggestionListAsyncImpl);
            workerDelegate.BeginInvoke(search, maxResults, asyncOp, null, null);
        }

        /// <summary>
        /// Removing the id is the whole cancellation: the worker sees the missing entry through
        /// TaskCanceled at its next check. The completion event is still raised, with canceled set.
        /// </summary>
        public void CancelAsync(object taskId)
        {
            AsyncOperation asyncOp = userStateToLifetime[taskId] as AsyncOperation;
            if (asyncOp != null)
            {
                lock (userStateToLifetime.SyncRoot)
                {
                    userStateToLifetime.Remove(taskId);
                }
            }
        }

        #endregion

        #region INPKeywordSearch async helpers

        /// <summary>
        /// Maps each task id to its AsyncOperation. When an id is absent, the indexer returns null,
        /// which is what TaskCanceled relies on.
        /// </summary>
        private readonly HybridDictionary userStateToLifetime = new HybridDictionary();

        private void InitializeDelegates()
        {
            _onCompletedDelegate = new SendOrPostCallback(GetSuggestionCompleted);
        }
        private void GetSuggestionCompleted(
                          object operationState)
        {
            GetSuggestionListCompletedEventArgs e =
                operationState as GetSuggestionListCompletedEventArgs;

            OnGetSuggestionListCompleted(e);
        }

        private SendOrPostCallback _onCompletedDelegate;
        private void OnGetSuggestionListCompleted(GetSuggestionListCompletedEventArgs e)
        {
            if (GetSuggestionListCompleted != null)
            {
                GetSuggestionListCompleted(this, e);
            }
        }

        /// <summary>
        /// A canceled task was already removed by CancelAsync. A finished one is removed here, so
        /// its id can be used again. PostOperationCompleted marshals the event to the captured
        /// context and ends the operation.
        /// </summary>
        private void CompletionMethod(List<string> suggestions, Exception exception, bool canceled, AsyncOperation asyncOp)
        {
            // If the task wasn't canceled, remove the task from our dictionary.
            // It's going to complete normally, and the user can reuse the 
            // task ID, if desired.
            if (!canceled)
            {
                lock (userStateToLifetime.SyncRoot)
                    userStateToLifetime.Remove(asyncOp.UserSuppliedState);
            }

            GetSuggestionListCompletedEventArgs e = new GetSuggestionListCompletedEventArgs(suggestions, exception, canceled, asyncOp.UserSuppliedState);

            // End the task. The asyncOp object is responsible 
            // for marshaling the call.
            asyncOp.PostOperationCompleted(_onCompletedDelegate, e);
        }

        private bool TaskCanceled(object taskId)
        {
            return (userStateToLifetime[taskId] == null);
        }

        /// <summary>
        /// Steps: up to maxResults database matches, then name and type matches, then sort, then
        /// cut to maxResults. For example 5 database hits plus "Mon" and "Monday" give 7 items, of
        /// which the first 5 after sorting are returned. A null or empty search gives a null list.
        /// Any exception goes to the event and is not thrown.
        /// </summary>
        private void GetSuggestionListAsyncImpl(string search,  int maxResults, AsyncOperation asyncOp)
        {
            List<string> list = null;
            Exception exception = null;

            if (!TaskCanceled(asyncOp.UserSuppliedState))
            {
                try
                {
                    if (null != search && search.Length > 0)
                    {
                        List<string> tempList = GetSuggestionsFromDS(search, asyncOp, maxResults);

                        // If canceled after the database step, the database results are kept but
                        // no name matches are added.
                        if (!TaskCanceled(asyncOp.UserSuppliedState))
                        {
                            tempList = AddEnhancedSuggestion(search, tempList, asyncOp);
                        }

                        if (null != tempList)
                        {
                            tempList.Sort();
                        }
                                        
                        if (null != tempList && tempList.Count > maxResults)
                        {
                            list = new List<string>();
                            list.AddRange(tempList.GetRange(0, maxResults));
                        }
                        else
                        {
                            list = tempList;
                        }
                    }
                } 
                catch (Exception e)
                {
                    exception = e;
                }
            }

            // Cancellation is checked again here, so a cancel during the work is reported as
            // canceled.
            CompletionMethod(list, exception, TaskCanceled(asyncOp.UserSuppliedState), asyncOp);
        }

        private List<string> GetSuggestionsFromDS(string search, AsyncOperation asyncOp, int nMaxSuggestions)
        {
            List<string> lst;
    
            using (NPPerformanceTimer NPPt = new NPPerformanceTimer("GetSuggestionsFromDS(async)"))
            {
                List<string> strList = new List<string>();
                // Any separator character gives an empty list without a database query, because
                // stored keywords are single words split on these characters.
                if (SearchContainsSeperator(search))
                {//in case search keyword contain some seperator characters, just return since no item is considered to match.
                    lst = strList;
                }
                else
                {
                    string query = this.GetSuggestionsQuery(search, nMaxSuggestions);

                    Array suggestionArray = SqliteDB.Execute(query);

                    lst=ConvertToList(suggestionArray);
                }
            }

            return lst;
        }


        /// <summary>
        /// Same matching as the overload without asyncOp, but it checks for cancellation after each
        /// group and after each content type. It returns null when canceled, so the event gets no
        /// partial list.
        /// </summary>
        private List<string> AddEnhancedSuggestion(string search, List<string> result, AsyncOperation asyncOp)
        {
            // search for week days
            for (int nIndex = 0; nIndex < _days[0].Length; nIndex++)
            {
                string short_day_name = _days[0][nIndex], long_day_name = _days[1][nIndex];

                if (short_day_name.Length >= search.Length)
                {
                    if (search.Equals(short_day_name.Substring(0, search.Length), StringComparison.CurrentCultureIgnoreCase))
                    {
                        result.Add(short_day_name);
                    }
                }

                if (long_day_name.Length >= search.Length)
                {
                    if (search.Equals(long_day_name.Substring(0, search.Length), StringComparison.CurrentCultureIgnoreCase))
                    {
                        result.Add(long_day_name);
                    }
                }
            }

            if (TaskCanceled(asyncOp.UserSuppliedState))
            {
                return null;
            }
            
            // search for months
            for (int nIndex = 0; nIndex < _months[0].Length - 1; nIndex++)
            {
                string short_month_name = _months[0][nIndex], long_month_name = _months[1][nIndex];

                if (short_month_name.Length >= search.Length)
                {
                    if (search.Equals(short_month_name.Substring(0, search.Length), StringComparison.CurrentCultureIgnoreCase))
                    {
                        result.Add(short_month_name);
                    }
                }

                if (long_month_name.Length >= search.Length)
                {
                    if (search.Equals(long_month_name.Substring(0, search.Length), StringComparison.CurrentCultureIgnoreCase))
                    {
                        result.Add(long_month_name);
                    }
                }
            }

            if (TaskCanceled(asyncOp.UserSuppliedState))
            {
                return null;
            }
            
            for (int i = 0; i < _ctInfos.Count; i++)
            {
                ILBContentTypeInfo ctInfo = (ILBContentTypeInfo)_ctInfos[i];

                string displayName = ctInfo.DisplayName;
                string[] givenKeywords = displayName.Split(_kwSeparators);
                foreach (string givenKeyword in givenKeywords)
                {
                    if (givenKeyword.Length >= search.Length)
                    {
                        if (search.Equals(givenKeyword.Substring(0, search.Length), StringComparison.CurrentCultureIgnoreCase))
                        {
                            result.Add(givenKeyword);
                        }
                    }
                }

                if (TaskCanceled(asyncOp.UserSuppliedState))
                {
                    return null;
                }
            }
            return result;
        }

        #endregion
    }
}
