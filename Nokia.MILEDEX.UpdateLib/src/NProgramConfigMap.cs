/*
 * Represents one program element of the setup XML: its setup-prog entries grouped by language, the
 * config currently selected, a UI install state and a cached installed version. The constructor
 * picks one entry per language for the running architecture and then chooses a starting language
 * from a preference list; SelectPreferredLanguageConfig and the LangID setter change the selection
 * later. Changes to the selection and to the version cache are announced through PropertyChanged
 * so that bound views can re-read IsInstalledAnyVer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;
using Nokia.ElneBex;

namespace Nokia.MILEDEX.UpdateLib
{

	public class NProgramConfigMap : INotifyPropertyChanged
	{

		protected string _programID;
		protected Dictionary<string, LanguageProgramConfigs> _dictLanguages = 
            new Dictionary<string, LanguageProgramConfigs>();
        protected List<NProgramConfig> _dependantOnThisList = new List<NProgramConfig>();
		protected NInstallConfig _rootConfig;
		protected NProgramConfig _configSel;
		protected NProgUIInstState _state;
		protected XmlElement _xmlElem;

        protected bool bVersionValid;
        protected System.Version versionInstalled;

		public NProgramConfigMap(NInstallConfig ic, XmlElement e)
		{
			_rootConfig = ic;
			_xmlElem = e;
			_programID = e.GetAttribute("id");
			_state = new NProgUIInstState(this);
            // Keyed by language id; an entry added here blocks any later entry for the same
            // language, which is how x64 entries take priority.
            Dictionary<string, NProgramConfig> architectureOverrides = new Dictionary<string,NProgramConfig>();

            if (WindowsVersion.IsWindowsX64)
            {
                // On 64-bit Windows the x64 entries are collected first; two x64 entries with the
                // same language make Add throw.
                XmlNodeList elementsArch = e.SelectNodes("nsi:setup-prog[@arch='x64']", _rootConfig.nsm);
                foreach (XmlElement eSetup in elementsArch)
                {
                    NProgramConfig nProgramConfig = new NProgramConfig(_rootConfig, this, eSetup);
                    architectureOverrides.Add(nProgramConfig.LangID, nProgramConfig);
                }
            }

            XmlNodeList elements = e.SelectNodes("nsi:setup-prog", _rootConfig.nsm);
            foreach (XmlElement eSetup in elements)
            {
                NProgramConfig nProgramConfig = new NProgramConfig(_rootConfig, this, eSetup);
                // The remaining entries fill only languages not yet taken, and x64 entries are
                // dropped on 32-bit Windows. For en-GB with both an x86 and an x64 entry, 64-bit
                // Windows gets the x64 one and 32-bit Windows the x86 one.
                if (!architectureOverrides.ContainsKey(nProgramConfig.LangID)
                    && (WindowsVersion.IsWindowsX64 || eSetup.GetAttribute("arch") != "x64"))
                {
                    architectureOverrides.Add(nProgramConfig.LangID, nProgramConfig);
                }
            }

            // The keys are unique, so each language group built here receives a single config.
            foreach (string strKey in architectureOverrides.Keys)
            {
                NProgramConfig nc = architectureOverrides[strKey];
                // All configs share the map's state object.
                nc.State = _state;
                LanguageProgramConfigs langPrgCfgs = GetConfigs(nc.LangID);
                if (langPrgCfgs == null)
                {
                    langPrgCfgs = new LanguageProgramConfigs();
                    langPrgCfgs.LangID = nc.LangID;
                    _dictLanguages.Add(nc.LangID, langPrgCfgs);
                }
                langPrgCfgs.configs.Add(nc);
            }

            string[] strOrder;
            if (!string.IsNullOrEmpty(ic.MainLangID))
            {
                // Preference order is the root's main language, then British English, then US
                // English.
                strOrder = new string[] { ic.MainLangID, "en-GB", "en-US" };
            }
            else
            {
                // If no key equals these ids exactly, the language-only fallback in
                // SelectPreferredLanguageConfig still matches any key starting with en.
                strOrder = new string[] { "en-uk", "en-us" };
            }

            SelectPreferredLanguageConfig(strOrder);
		}

        public List<NProgramConfig> DependantOnThisList
        {
            get { return _dependantOnThisList; }
        }

		public NProgramConfig ConfigSel
		{
			get
			{
				return _configSel;
			}

			set
			{
				// IsInstalledAnyVer depends on the selection, so both names are raised, even when
				// the same config is assigned again.
				_configSel = value;
                this.OnPropertyChanged("ConfigSel");
                this.OnPropertyChanged("IsInstalledAnyVer");
			}
		}

		public string ProgramID
		{
			get { return _programID; }
		}


		/// <summary>
		/// Returns whether the product is MILEDEX.
		/// </summary>
		public bool IsMILEDEX
		{
			get { return _programID.Equals("n-ovi-suite", StringComparison.OrdinalIgnoreCase); }
		}

		public bool IsInstalledAnyVer
		{
			get
			{
                // Looks only at the selected language's group and reports true if any config in it
                // is installed, whatever its version.
                if (_configSel == null)
                    return false;
                LanguageProgramConfigs langConfig;
                _dictLanguages.TryGetValue(this.LangID, out langConfig);
                if (langConfig == null)
                    return false;

                foreach (var conf in langConfig.configs)
                {
                    if (conf.IsInstalled)
                        return true;
                }

                return false;
			}
		}

		public bool IsMandatoryUpdate
		{
			get
			{
                LanguageProgramConfigs langConfig;
                // Reads LangID, which needs a selected config.
                _dictLanguages.TryGetValue(this.LangID, out langConfig);
                if (langConfig == null)
                    return false;

                foreach (var conf in langConfig.configs)
                {
                    if (conf.IsMandatoryUpdate)
                        return true;
                }

                return false;
			}
		}

		public NProgUIInstState State
		{
			get { return _state; }
		}

		public string LangFrom
		{
			// GetAttribute returns an empty string when the attribute is absent, which
			// IsDependentOnOtherPkgLang treats as no dependency.
			get { return _xmlElem.GetAttribute("lang-from"); }
		}

		public bool IsDependentOnOtherPkgLang
		{
			get { return !string.IsNullOrEmpty(LangFrom); }
		}

		public List<string> Languages
		{
			get
			{
				// Builds a new list on each call, holding only the languages whose culture the
				// machine supports, in dictionary order; SelectPreferredLanguageConfig takes the
				// first entry as its last resort.
				List<string> arLang = new List<string>();
				foreach (KeyValuePair<string, LanguageProgramConfigs> pair in _dictLanguages)
				{
					string cultureInfo = pair.Key;
					if (_rootConfig.CultureIsSupported(cultureInfo))
					{
						arLang.Add(pair.Key);
					}
				}
				return arLang;
			}
		}

		public string LangID
		{
			// Throws if no config has been selected.
			get { return _configSel.LangID; }
			set
			{
                LanguageProgramConfigs langPrgCfgs;
                // An unknown language is ignored and the selection stays as it was; a known one
                // selects that language's newest config.
                if (_dictLanguages.TryGetValue(value, out langPrgCfgs))
				{
					ConfigSel = langPrgCfgs.GetNewest();
				}
			}
		}

        public NProgramConfig GetNewestConfig(string strLanguage)
		{
            LanguageProgramConfigs configs = GetConfigs(strLanguage);
            return (configs !=null)? configs.GetNewest() : null;
        }

        protected NProgramConfig GetNewestConfigRegardlessGeographicArea(string strLanguage)
        {
            LanguageProgramConfigs configs = GetConfigsRegardlessGeographicArea(strLanguage);
            return (configs != null) ? configs.GetNewest() : null;
        }

        protected LanguageProgramConfigs GetConfigs(string strLanguage)
        {
            LanguageProgramConfigs configs = null;
            if (!String.IsNullOrEmpty(strLanguage))
            {
                _dictLanguages.TryGetValue(strLanguage, out configs);
            }
            return configs;
        }

        /// <summary>
        /// Returns the first group, in dictionary order, whose key shares the two-letter language
        /// part.
        /// </summary>
        protected LanguageProgramConfigs GetConfigsRegardlessGeographicArea(string strLanguage)
        {
            LanguageProgramConfigs configs = null;
            if (!String.IsNullOrEmpty(strLanguage))
            {
                foreach (KeyValuePair<string, LanguageProgramConfigs> kvp in _dictLanguages)
                {
                    // Compare the first two characters (the language part), e.g. "en-GB" matches "en-US".
                    if (String.Compare(strLanguage, 0, kvp.Key, 0, 2, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        configs = kvp.Value;
                        break;
                    }
                }
            }
            return configs;
        }
        
        public void SelectPreferredLanguageConfig(string[] arStrLangOrder)
		{
			// language preferences

			foreach (string strLang in arStrLangOrder)
			{
                // The exact key is tried before the language-only match, and the first preference
                // with any hit wins: with {"de-AT","en-GB"} and keys de-DE and en-GB, de-DE is
                // chosen.
                NProgramConfig c = GetNewestConfig(strLang);
                if (c == null)
                {
                    c = GetNewestConfigRegardlessGeographicArea(strLang);
                }
                if (c != null)
                {
                    this.ConfigSel = c;
                    return;
                }
			}
            // When no preference matches, the first supported language is taken; if there is none,
            // the selection is left unchanged and may stay null.
            List<string> allLangs = this.Languages;
            if (allLangs.Count > 0)
            {
                this.ConfigSel = GetNewestConfig(allLangs[0]);
            }
		}

		public override string ToString()
		{
			return _programID;
		}

        #region Version Cache

        public bool TryGetVersion(out System.Version ver)
        {
            // Only a version stored since the last InvalidateVersion counts; otherwise ver is null
            // and false is returned.
            if (bVersionValid)
            {
                ver = versionInstalled;
            }
            else
            {
                ver = null;
            }
            return bVersionValid;
        }

        public void InvalidateVersion()
        {
            bVersionValid = false;
            // Clearing the cache may change what is shown as installed, so listeners are told to
            // re-read IsInstalledAnyVer.
            this.OnPropertyChanged("IsInstalledAnyVer");
        }

        public void StoreVersion(System.Version ver)
        {
            // No PropertyChanged is raised here.
            versionInstalled = ver;
            bVersionValid = true;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate keeps a concurrent unsubscribe from leaving a null to call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }

    /// <summary>
    /// A wrapper of a collection of language specific program configs.
    /// </summary>
    public class LanguageProgramConfigs
    {
        private string _langID;
        
        public string LangID
        {
            get { return _langID; }
            set { _langID = value; }
        }

        /// <summary>
        /// Filled by NProgramConfigMap's constructor and scanned by GetNewest.
        /// </summary>
        public Collection<NProgramConfig> configs
            = new Collection<NProgramConfig>();

        public NProgramConfig GetNewest()
        {
            NProgramConfig configNewest = null;
            System.Version verNewest = null;
            System.Version verCurrent;
            foreach (NProgramConfig config in configs)
            {
                verCurrent = config.PackageVersionNumber;
                // Keeps the highest PackageVersionNumber; on a tie the earlier config stays, and
                // an empty collection yields null.
                if (configNewest == null || verCurrent > verNewest)
                {
                    configNewest = config;
                    verNewest = verCurrent;
                }
            }
            return configNewest;
        }
    }
}
