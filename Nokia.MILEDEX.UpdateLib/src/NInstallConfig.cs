/*
 * Holds the parsed setup XML and the list of programs built from it. LoadConfigFile must run
 * first: it loads the document, creates the namespace manager that every later query uses, works
 * out the downloads base URL, maps language ids to names and builds the program list through
 * ReloadPrograms and LoadPrograms, which end by raising Loaded. SetPreferredLanguages then chooses
 * a language for each program and reads category names in the main language, rebuilding the
 * programs when the main language changes. FilterBySupportedModels prunes the list, and
 * GetCatComparer orders programs by the category order read from the document.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using Nokia.ElneBex;

namespace Nokia.MILEDEX.UpdateLib
{
    public class NInstallConfig
    {
        /// <summary>
        /// Raised at the end of every LoadPrograms run, including reloads and merges.
        /// </summary>
        public event EventHandler Loaded;
       
		protected ProgramCfgMapList _listPrograms  = new ProgramCfgMapList();
        /// <summary>
        /// Keys are upper-cased UI culture ids so that GetLangName finds them regardless of case.
        /// </summary>
        protected Dictionary<string, string> dictLangIDToName = new Dictionary<string, string>();
        protected Dictionary<string, string> dictCatIDToName = new Dictionary<string, string>();
        protected XmlDocument xmlDocMaster = new XmlDocument();
        /// <summary>
        /// Category ids in document order, filled by SetPreferredLanguages and used by CatSort;
        /// null until then.
        /// </summary>
        protected string[] arCatOrder;

		/// <summary>
		/// Stays null until SetPreferredLanguages runs, and until then SetNonSelectedLanguages does
		/// nothing.
		/// </summary>
		protected string[] arStrLangPreferenceOrder;
        /// <summary>
        /// Filled on first use by CultureIsSupported and kept for the life of the object.
        /// </summary>
        protected System.Globalization.CultureInfo[] installedCultures;

        protected string _mainLangID;
       
        protected string _configXMLDir;

        protected Uri _downloadsBaseUrl = null;
       
        protected string _programListLocalFilename;
       

		protected XPathNavigator xpn;
        /// <summary>
        /// Created in LoadConfigFile; every XPath query here and in NProgramConfigMap passes it, so
        /// it is null before the first load.
        /// </summary>
        public XmlNamespaceManager nsm;

        public NInstallConfig()
        {
            // Defaults to the thread's UI culture, for example "en-GB"; SetPreferredLanguages may
            // replace it.
            _mainLangID = Thread.CurrentThread.CurrentUICulture.Name;
            
            this.ConfigXMLDir = UpdateManagerTempDir;
        }

        public static string UpdateManagerTempDir
        {
            get
            {
                // The user-level TEMP variable is preferred, and Path.GetTempPath is used when
                // that variable is not set.
                return Path.Combine(
                    Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.User) ?? Path.GetTempPath(),
                    "Nokia Nseries Update Manager");
            }
        }

        public string ProgramListLocalFilename
        {
            get { return _programListLocalFilename; }
            set { _programListLocalFilename = value; }
        }

        public Uri DownloadsBaseUrl
        {
            get
            {
                // An empty document means LoadConfigFile has not run, so there is no base URL to
                // return.
                if (!xmlDocMaster.HasChildNodes)
                    throw new InvalidOperationException(); // call LoadConfigFile first 
                return _downloadsBaseUrl;
            }
        }

        /// <summary>
		///     Gets list of all program/language pairs (<see cref="NProgramConfigMap"/>) whose 
		///     entries are available for display or activation.
        /// </summary>
        /// <remarks>
        ///     member language lists may be iterated to compile indexes based on language or other criteria.
		///     list may be reloaded and change under foot.
        /// </remarks>
        public ProgramCfgMapList ListPrograms
        {
            get { return _listPrograms; }
        }


        /// <summary>
        ///     Specifies primary language for displaying friendly names and messages.
        /// </summary>
        public string MainLangID
        {
            get { return _mainLangID; }
            set { _mainLangID = value; }
        }

        public string ConfigXMLDir
        {
            get { return _configXMLDir; }
            set { _configXMLDir = value; }
        }

        public void MergePrograms(string strPath)
        {
            // Programs from the extra file are appended without clearing the list, and GetProgram
            // returns the first map if an id repeats; the namespace manager from the last
            // LoadConfigFile is reused, so that call must come first.
            XmlDocument newXmlDoc = new XmlDocument();
            newXmlDoc.Load(strPath);
            LoadPrograms(newXmlDoc);
        }

        public void LoadConfigFile(string strPath, string originatingUrl)
        {
            xmlDocMaster.Load(strPath);
            
            xpn = xmlDocMaster.CreateNavigator();

            // Binds the nsi prefix that every query in this class uses.
            nsm = new XmlNamespaceManager(xpn.NameTable);
            nsm.AddNamespace("nsi", "http://vendor.example/nsi/setup#");
            XmlElement elemUpdateServer = (XmlElement)xmlDocMaster.SelectSingleNode("nsi:nsi-setup/nsi:updateserver", nsm);
            string downloadsURL;
            // downloadsURL is assigned inside the condition, so it is read only when the element
            // exists.
            if (elemUpdateServer != null &&
                !String.IsNullOrEmpty(downloadsURL = elemUpdateServer.GetAttribute("downloadsurl")))
            {
                _downloadsBaseUrl = new Uri(downloadsURL);
            }
            else
            {
                // Without a downloadsurl attribute the base is the folder of the URL the file came
                // from, or of the configured URL when none was given: a URL ending in
                // /dir/setup.xml yields one ending in /dir/. Text with no slash gives an empty
                // string, which the Uri constructor rejects.
                string baseUrl = string.IsNullOrEmpty(originatingUrl) ? UpdateManagerGlobals.Configuration.ConfigURL : originatingUrl;
                _downloadsBaseUrl = new Uri(baseUrl.Substring(0, baseUrl.LastIndexOf('/') + 1));
            }

            // Cleared so that a second load does not hit duplicate keys; Add still throws if one
            // document lists the same language twice.
            dictLangIDToName.Clear();
            XmlNodeList elemLanguagesList = xmlDocMaster.SelectNodes("nsi:nsi-setup/nsi:languages/nsi:language", nsm);
            foreach (XmlElement elemsetupLQement in elemLanguagesList)
            {
                string langId = elemsetupLQement.GetAttribute("lang");
                string strLang = MiledexLanguageIds.ConvertLanguageIdToUICultureId(langId);// update language ids to match the ui cultures
                dictLangIDToName.Add(strLang.ToUpperInvariant(), elemsetupLQement.GetAttribute("lang-name"));
            }

            // Runs after the language names are in place and replaces the whole program list.
            ReloadPrograms();
        }

		void ReloadPrograms()
		{
			// Clearing first means a reload never keeps programs from an earlier document, merged
			// ones included.
			ClearPrograms();
			LoadPrograms(xmlDocMaster);
		}

        public bool CultureIsSupported(string strCulture)
        {
            // The installed cultures are enumerated once and then cached.
            if (installedCultures == null)
            {
                installedCultures =
                    System.Globalization.CultureInfo.GetCultures(
                        System.Globalization.CultureTypes.InstalledWin32Cultures);
            }
            System.Globalization.CultureInfo culture;
            try
            {
                // An invalid name throws ArgumentException, and a null name throws
                // ArgumentNullException, which derives from it, so both cases return false.
                culture = new System.Globalization.CultureInfo(strCulture);
            }
            catch (ArgumentException)
            {
                return false;
            }
            foreach (System.Globalization.CultureInfo ci in installedCultures)
            {
                // Only the language part is compared, so "en-GB" counts as supported whenever any
                // English culture is installed.
                if (culture.TwoLetterISOLanguageName == ci.TwoLetterISOLanguageName)
                {
                    return true;
                }
            }
            return false;
        }

        void ClearPrograms()
        {
            _listPrograms.Clear();
        }

        void LoadPrograms(XmlDocument xmlDoc)
        {
            // add programs
            XmlNodeList elemsProg = xmlDoc.SelectNodes("nsi:nsi-setup/nsi:programs/nsi:program", nsm);
            // First pass: programs without setup-prog entries are skipped, and every map is
            // created before any dependency is resolved, so a dependency can refer to a program
            // listed later in the file.
            foreach (XmlElement elemsetupProg in elemsProg)
            {
                XmlNodeList elemsProgImpl = elemsetupProg.SelectNodes("nsi:setup-prog", nsm);
                if (elemsProgImpl.Count > 0)
                {
                    _listPrograms.Add(new NProgramConfigMap(this, elemsetupProg));
                }
            }

            // add dependings
            NProgramConfigMap map;
            XmlNodeList dependencies;
            // Second pass: dependencies are wired only for programs that got a map; depend-on
            // entries go in as plain dependencies, bundle entries with the bundle flag set.
            foreach (XmlElement elemsetupProg in elemsProg)
            {
                map = GetProgram(elemsetupProg.GetAttribute("id"));
                if (map == null)
                    continue;
                dependencies = elemsetupProg.SelectNodes("nsi:dependencies/nsi:depend-on", nsm);
                AddDependencies(dependencies, map, false);
                dependencies = elemsetupProg.SelectNodes("nsi:dependencies/nsi:bundle", nsm);
                AddDependencies(dependencies, map, true);
            }
            // Languages follow the lang-from program only once all maps exist, and before
            // SetNonSelectedLanguages runs.
            _listPrograms.InitDependingLanguages();

            // Passing the current main language reselects the programs that have no selection or
            // still use that language, using the stored preference order.
            SetNonSelectedLanguages(this.MainLangID);

            // Copying the delegate first keeps a handler removed on another thread from leaving a
            // null to call.
            EventHandler ehandler = Loaded;
            if (ehandler != null)
            {
                ehandler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Adds the given dependencies to every language config of the program.
        /// </summary>
        /// <remarks>
        /// Dependencies may have "lang" and "arch" attributes. These attributes are used in order to filter
        /// the dependencies by the main language and by the architecture of the machine Update Manager is running in.
        /// </remarks>
        void AddDependencies(XmlNodeList dependencies, NProgramConfigMap map, bool isBundle)
        {
            // Compared with the arch attribute, so a dependency marked x64 is skipped on 32-bit
            // Windows and one marked x86 is skipped on 64-bit Windows.
            string osSuffix = WindowsVersion.IsWindowsX64 ? "x64" : "x86";
            foreach (XmlElement elemsetupReq in dependencies)
            {
                // An unknown id yields null and the entry is ignored.
                NProgramConfigMap mapDep = GetProgram(elemsetupReq.GetAttribute("id"));
                string strLang = MiledexLanguageIds.ConvertLanguageIdToUICultureId(elemsetupReq.GetAttribute("lang"));
                string strArch = elemsetupReq.GetAttribute("arch");
                if (mapDep != null)
                {
                    List<string> langIds = map.Languages;
                    foreach (string strLangID in langIds)
                    {
                        // Each of the dependent program's languages gets the dependency on its
                        // newest config.
                        NProgramConfig nc = map.GetNewestConfig(strLangID);
                        bool bCanAdd = true;
                        // A lang attribute limits the dependency to the main language; an empty
                        // attribute matches every language.
                        if (!String.IsNullOrEmpty(strLang))
                        {
                            bCanAdd = bCanAdd && strLang.Equals(this.MainLangID, StringComparison.OrdinalIgnoreCase);
                        }
                        if (!String.IsNullOrEmpty(strArch))
                        {
                            bCanAdd = bCanAdd && strArch.Equals(osSuffix, StringComparison.OrdinalIgnoreCase);
                        }
                        if (bCanAdd)
                        {
                            // Even when the filters pass, the dependency is added only if at least
                            // one of its languages has a newest config supported by the running
                            // Windows version.
                            bCanAdd = false;
                            List<string> mapDepLangs = mapDep.Languages;
                            foreach (string strDepLangID in mapDepLangs)
                            {
                                NProgramConfig cDep = mapDep.GetNewestConfig(strDepLangID);
                                if (cDep.IsSupportedByCurrentWindowsVer)
                                {
                                    bCanAdd = true;
                                    break;
                                }
                            }
                        }
                        if (bCanAdd)
                        {
                            nc.AddDependency(mapDep, isBundle);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The array needs at least one element, because its first entry becomes the main language.
        /// </summary>
        public void SetPreferredLanguages(string[] arStrLangOrder)
        {
            arStrLangPreferenceOrder = arStrLangOrder;
            string mainLang = this.MainLangID;
            // The old main language is kept in mainLang so that the end of the method can decide
            // whether to reload.
            this.MainLangID = arStrLangOrder[0];
            foreach (NProgramConfigMap map in _listPrograms)
            {
                map.SelectPreferredLanguageConfig(arStrLangPreferenceOrder);
            }

            // read localized category names from XML
            dictCatIDToName.Clear();
            // Category names are read in the main language; arCatOrder keeps every category in
            // document order, even those without a matching name, so that CatSort can rank them
            // all.
            XmlNodeList elemsCats = xmlDocMaster.SelectNodes("nsi:nsi-setup/nsi:categories/nsi:category", nsm);
            arCatOrder = new string[elemsCats.Count];
            int indArCat = 0;
            foreach (XmlElement ecat in elemsCats)
            {
                // The UI culture id is converted back to the document's language id form to match
                // the lang attribute.
                string xpathRes = "nsi:resourceText[@id='name'][@lang='" +
                    MiledexLanguageIds.ConvertUICultureIdToLanguageId(this.MainLangID)  + "']";
                arCatOrder[indArCat] = ecat.GetAttribute("id");
                XmlElement eligiblematch = (XmlElement)ecat.SelectSingleNode(xpathRes, nsm);
                if (eligiblematch != null)
                {
                    // Add throws if the document repeats a category id.
                    dictCatIDToName.Add(arCatOrder[indArCat], eligiblematch.GetAttribute("text"));
                }
                ++indArCat;
            }

            // A new main language changes which lang-filtered dependencies apply, so the programs
            // are rebuilt from the document, and the reload's SetNonSelectedLanguages applies the
            // new preference order.
            if (!mainLang.Equals(this.MainLangID, StringComparison.CurrentCultureIgnoreCase))
            {
                ReloadPrograms();
            }
        }

		protected void SetNonSelectedLanguages(string strOldMainLang)
		{
			// reselect the preferred language for programs without a selection or still in the old main language
			if (arStrLangPreferenceOrder != null)
			{
				foreach (NProgramConfigMap map in _listPrograms)
				{
					// Programs already set to some other language keep it.
					if ((map.ConfigSel == null) || (map.LangID == strOldMainLang))
						map.SelectPreferredLanguageConfig(arStrLangPreferenceOrder);
				}
			}
		}

		public string GetCatName(string strID)
		{
            string strReturn;
            bool bLangFound = dictCatIDToName.TryGetValue(strID, out strReturn);
            if (!bLangFound)
            {
                // An unknown id gives an empty string, never null.
                return "";
            }
            return strReturn;
		}
		
		public string GetLangName(string strID)
		{
			string strReturn = "";
			// Null, empty and unknown ids all yield an empty string; the lookup upper-cases the id
			// to match how the keys were stored.
			bool bLangFound = !String.IsNullOrEmpty(strID) && dictLangIDToName.TryGetValue(strID.ToUpperInvariant(), out strReturn);
			if (!bLangFound)
			{
				return "";
			}
			return strReturn;
		}

        public NProgramConfigMap GetProgram(string strID)
        {
            // A linear, case-sensitive search in which the first map with the id wins.
            foreach (NProgramConfigMap item in _listPrograms)
            {
                if (item.ProgramID == strID)
                    return item;
            }
            return null;
        }


        public void FilterBySupportedModels(string[] arSupported)
        {
            // Iterating over a copy lets maps be removed from the observable collection inside the
            // loop.
            NProgramConfigMap[] maps = new NProgramConfigMap[_listPrograms.Count];
            _listPrograms.CopyTo(maps, 0);
            foreach (NProgramConfigMap map in maps)
            {
                string[] arProdSup = map.ConfigSel.SupportedModels;
                // Programs whose selected config lists no models are always kept.
                if (arProdSup != null)
                {
                    bool bToRemove = false;
                    if (arSupported != null && arSupported.Length > 0)
                    {
                        // A program stays if any of its models equals a model in arSupported,
                        // ignoring case: models {"A","B"} against {"b"} keep it, and against {"C"}
                        // remove it. When no supported models are given, every program that lists
                        // models is removed.
                        for (int j = 0; !bToRemove && (j < arProdSup.Length); j++)
                        {
                            string strModTest = arProdSup[j];
                            foreach (string strModPhone in arSupported)
                            {
                                if (strModPhone.Equals(strModTest, StringComparison.OrdinalIgnoreCase))
                                {
                                    bToRemove = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (!bToRemove)
                        _listPrograms.Remove(map);
                }
            }
        }

        public IComparer GetCatComparer()
        {
            // arCatOrder is filled only by SetPreferredLanguages, so that must have run before
            // anything is sorted with this comparer.
            return new CatSort(arCatOrder);
        }

		protected class CatSort : IComparer
		{
			private string[] arKeys;
			
			public CatSort(string[] Keys)
			{
				arKeys = Keys;
			}

			/// <summary>
			/// Compares the categories of the two maps' selected configs; a category missing from
			/// arKeys gets index -1 and sorts ahead of the listed ones.
			/// </summary>
			public int Compare(object x, object y)
			{
				string idCatX = (x as NProgramConfigMap).ConfigSel.CategoryID;
				string idCatY = (y as NProgramConfigMap).ConfigSel.CategoryID;

				if (idCatX == idCatY)
					return 0;

				return (GetCatInd(idCatX) <= GetCatInd(idCatY)) ? -1 : 1;
			}

			/// <summary>
			/// Returns the id's position in arKeys, or -1 when it is absent.
			/// </summary>
			protected int GetCatInd(string strID)
			{
				int max = arKeys.Length;
				for (int i = 0; i < max; i++)
				{
					if (arKeys[i] == strID)
						return i;
				}
				return -1;
			}
		}
    }
}
