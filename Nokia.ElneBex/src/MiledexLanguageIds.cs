/*
 * Translates between .NET culture names, the language ids stored on phones and help file language
 * ids, using one static table of three-way rows. Every lookup scans the table in order and
 * compares case-insensitively, so the first matching row wins. Culture to phone id falls back to
 * the culture's parent name or two-letter ISO code when no row matches. Culture to help id falls
 * back to null, and phone id to culture returns its input unchanged. The CultureInfo overloads
 * only forward the culture's Name.
 */
using System.Globalization;using System;namespace Nokia.ElneBex
{
	
	//This maps language ids, especially for PCS 3, to the language ids used else where
	//The most common use is to convert UI Culture info to a Language ID
	//This list assumes an older version for mapping language id
	public class MiledexLanguageIds
	{
		//Exception Languages to map
		public const string CULTURE_INFO_ID_TAGALOG = "tl-PH-Nokia";

		//Language ID stored on phone
		public const string AR = "ar";
		public const string BG = "bg";
		public const string BN = "bn";
		public const string CS = "cs";
		public const string DA = "da";
		public const string DE = "de";
		public const string EL = "el";
		/// <summary>
		/// The phone id for British English is en-uk, not the en-gb culture form.
		/// </summary>
		public const string EN_GB = "en-uk";
		public const string EN_US = "en-us";
		public const string ES_ES = "es-es";
		public const string ES_MX = "es-mx";
		public const string ET = "et";
		public const string FA = "fa";
		public const string FI = "fi";
		public const string FR_CA = "fr-ca";
		public const string FR_FR = "fr-fr";
		public const string HI = "hi";
		public const string HU = "hu";
		public const string HR = "hr";
		/// <summary>
		/// The phone id for Indonesian is in, not the culture code id.
		/// </summary>
		public const string ID = "in";
		public const string IT = "it";
		/// <summary>
		/// The phone id for Hebrew is iw, not the culture code he.
		/// </summary>
		public const string HE = "iw";
		public const string JA = "ja";
		public const string KA = "ka";
		public const string KO = "ko";
		public const string LT = "lt";
		public const string LV = "lv";
		/// <summary>
		/// The phone id behind this constant is ml, shared by the ms and ms-MY rows.
		/// </summary>
		public const string MS = "ml";
		public const string NL_NL = "nl-nl";
		public const string NO = "no";
		public const string PL = "pl";
		public const string PT_BR = "pt-br";
		public const string PT_PT = "pt-pt";
		public const string RO = "ro";
		public const string RU = "ru";
		public const string SK = "sk";
		public const string SL = "sl";
		public const string SR = "sr";
		public const string SV = "sv";
		public const string TE = "te";
		public const string TH = "th";
		public const string TL = "tl";
		public const string TR = "tr";
		public const string UK = "uk";
		public const string UR = "ur";
		public const string VI = "vi";
		public const string ZH_CN = "zh-cn";
		public const string ZH_HK = "zh-hk";
		public const string ZH_TW = "zh-tw";

		//Culture Info IDs that don't map 1:1 with the Language ID
		public const string CULT_EN_GB	= "en-GB";
		public const string CULT_EN_US	= "en-US";

		//help file language id
		public const string H_AR		= "ara";
		public const string H_CS		= "cze";
		public const string H_DA		= "dan";
		public const string H_NL		= "dut";
		public const string H_EN_GB		= "eng";
		public const string H_EN_US		= "eng-us";
		public const string H_FI		= "fin";
		public const string H_DE		= "ger";
		public const string H_EL		= "gre";
		public const string H_HE		= "heb";
		public const string H_HU		= "hun";
		public const string H_ID		= "ind";
		public const string H_IT		= "ita";
		public const string H_JA		= "jpn";
		public const string H_KO		= "kor";
		public const string H_MS		= "may";
		public const string H_NO		= "nor";
		public const string H_PL		= "pol";
		public const string H_RO		= "rum";
		public const string H_RU		= "rus";
		public const string H_SK		= "slk";
		public const string H_SL		= "slv";
		public const string H_SV		= "swe";
		public const string H_TH		= "tha";
		public const string H_TR		= "tur";
		public const string H_VI		= "vie";
		public const string H_ES_ES		= "spa";
		public const string H_ES_MX		= "spa-co";
		public const string H_FR_FR		= "fre";
		public const string H_FR_CA		= "fre-ca";
		public const string H_PT_PT		= "por";
		public const string H_PT_BR		= "por-br";
		public const string H_ZH_HK		= "chi-hk";
		public const string H_ZH_CN		= "chi-sc";
		public const string H_ZH_TW		= "chi-tc";
		public const string H_TL_PH		= "tgl";
		public const string H_HI		= "hin";

		//stops anyone trying to create dud instances instead of using the static method
		private MiledexLanguageIds()
		{}

		/// <summary>
		/// Row order matters for the reverse lookup, because ConvertLanguageIdToUICultureId returns
		/// the first row with a matching phone id. So en-uk maps back to en-GB, ml to ms-MY, in to
		/// id-ID, iw to he-IL, and nl-nl to nl rather than nl-NL or nl-BE. A row with a null help
		/// id makes the help lookup return null, the same as no row. th-TH is listed twice with
		/// identical values, so the second entry never changes a result.
		/// </summary>
		private static LanguageIdConversion[] conversionMap = new LanguageIdConversion[] 
		{
			new LanguageIdConversion(CULT_EN_GB, MiledexLanguageIds.EN_GB, H_EN_GB),
			new LanguageIdConversion("ms-MY", MiledexLanguageIds.MS, H_MS),
			new LanguageIdConversion("id-ID", MiledexLanguageIds.ID, H_ID),
			new LanguageIdConversion("he-IL", MiledexLanguageIds.HE, H_HE),
			new LanguageIdConversion("ms", MiledexLanguageIds.MS, H_MS),
			new LanguageIdConversion("id", MiledexLanguageIds.ID, H_ID),
			new LanguageIdConversion("he", MiledexLanguageIds.HE, H_HE),
			new LanguageIdConversion("nl", MiledexLanguageIds.NL_NL, H_NL),
			new LanguageIdConversion("nl-BE", MiledexLanguageIds.NL_NL, H_NL),
			new LanguageIdConversion(MiledexLanguageIds.CULTURE_INFO_ID_TAGALOG, MiledexLanguageIds.TL, H_TL_PH),
			new LanguageIdConversion(MiledexLanguageIds.CULT_EN_US, MiledexLanguageIds.EN_US, H_EN_US),
			new LanguageIdConversion("es-ES", MiledexLanguageIds.ES_ES, H_ES_ES),
			new LanguageIdConversion("es-MX", MiledexLanguageIds.ES_MX, H_ES_MX),
			new LanguageIdConversion("fr-CA", MiledexLanguageIds.FR_CA, H_FR_CA),
			new LanguageIdConversion("fr-FR", MiledexLanguageIds.FR_FR, H_FR_FR),
			new LanguageIdConversion("nl-NL", MiledexLanguageIds.NL_NL, H_NL),
			new LanguageIdConversion("pt-BR", MiledexLanguageIds.PT_BR, H_PT_BR),
			new LanguageIdConversion("pt-PT", MiledexLanguageIds.PT_PT, H_PT_PT),
			new LanguageIdConversion("zh-CN", MiledexLanguageIds.ZH_CN, H_ZH_CN),
			new LanguageIdConversion("zh-HK", MiledexLanguageIds.ZH_HK, H_ZH_HK),
			new LanguageIdConversion("zh-TW", MiledexLanguageIds.ZH_TW, H_ZH_TW),
			new LanguageIdConversion("ar-SA", MiledexLanguageIds.AR, H_AR),
			new LanguageIdConversion("bg-BG", MiledexLanguageIds.BG, null),
			new LanguageIdConversion("bn-BD", MiledexLanguageIds.BN, null),
			new LanguageIdConversion("cs-CZ", MiledexLanguageIds.CS, H_CS),
			new LanguageIdConversion("da-DK", MiledexLanguageIds.DA, H_DA),
			new LanguageIdConversion("de-DE", MiledexLanguageIds.DE, H_DE),
			new LanguageIdConversion("el-GR", MiledexLanguageIds.EL, H_EL),
			new LanguageIdConversion("et-EE", MiledexLanguageIds.ET, null),
			new LanguageIdConversion("fa-IR", MiledexLanguageIds.FA, null),
			new LanguageIdConversion("fi-FI", MiledexLanguageIds.FI, H_FI),
			new LanguageIdConversion("hi-IN", MiledexLanguageIds.HI, H_HI),
			new LanguageIdConversion("hu-HU", MiledexLanguageIds.HU, H_HU),
			new LanguageIdConversion("hr-HR", MiledexLanguageIds.HR, null),
			new LanguageIdConversion("it-IT", MiledexLanguageIds.IT, H_IT),
			new LanguageIdConversion("ja-JP", MiledexLanguageIds.JA, H_JA),
			new LanguageIdConversion("ka-GE", MiledexLanguageIds.KA, null),
			new LanguageIdConversion("ko-KR", MiledexLanguageIds.KO, H_KO),
			new LanguageIdConversion("lt-LT", MiledexLanguageIds.LT, null),
			new LanguageIdConversion("lv-LV", MiledexLanguageIds.LV, null),
			new LanguageIdConversion("nb-NO", MiledexLanguageIds.NO, H_NO),
			new LanguageIdConversion("pl-PL", MiledexLanguageIds.PL, H_PL),
			new LanguageIdConversion("ro-RO", MiledexLanguageIds.RO, H_RO),
			new LanguageIdConversion("ru-RU", MiledexLanguageIds.RU, H_RU),
			new LanguageIdConversion("sk-SK", MiledexLanguageIds.SK, H_SK),
			new LanguageIdConversion("sl-SI", MiledexLanguageIds.SL, H_SL),
			new LanguageIdConversion("sr-Cyrl-SP", MiledexLanguageIds.SR, null),
			new LanguageIdConversion("sv-SE", MiledexLanguageIds.SV, H_SV),
			new LanguageIdConversion("te-IN", MiledexLanguageIds.TE, null),
			new LanguageIdConversion("th-TH", MiledexLanguageIds.TH, H_TH),
			new LanguageIdConversion("th-TH", MiledexLanguageIds.TH, H_TH),
			new LanguageIdConversion("tr-TR", MiledexLanguageIds.TR, H_TR),
			new LanguageIdConversion("uk-UA", MiledexLanguageIds.UK, null),
			new LanguageIdConversion("ur-PK", MiledexLanguageIds.UR, null),
			new LanguageIdConversion("vi-VN", MiledexLanguageIds.VI, H_VI)
		};

		/// <summary>
		/// Holds neutral two-letter prefixes such as zh and ar, not full culture names like zh-CN.
		/// </summary>
		public static string[] LargeFontCultureIds = {"zh", "ar", "ja", "he", "hi", "th", "ko"};

		/// <summary>
		/// Convert a miledex UI culture name to the Language ID format used by PCS_VT & Nseries phones
		/// </summary>
		/// <param name="uiCulture"></param>
		/// <returns>Language ID for phone</returns>
		public static string ConvertUICultureIdToLanguageId(string uiCulture)
		{
			// Tries an exact table match first, ignoring case. For example, EN-gb finds the en-GB
			// row and returns en-uk.
			foreach(LanguageIdConversion l in conversionMap)
			{
				if(String.Compare(uiCulture, l.CultureId, StringComparison.OrdinalIgnoreCase) == 0)
					return l.LanguageId;
			}

			// Reached only for cultures with no row; GetCultureInfo throws for a null or unknown
			// name. Example: de-AT has no row and its parent is de, so de is returned.
			CultureInfo ci = CultureInfo.GetCultureInfo(uiCulture);
			
			// For a neutral culture such as fr, the parent is the invariant culture, whose Name is
			// empty, so the two-letter ISO code fr is returned instead.
			if(!String.IsNullOrEmpty(ci.Parent.Name))
			{
				return ci.Parent.Name;
			}
				
			return ci.TwoLetterISOLanguageName;
		}
		
		/// <summary>
		/// Forwards ci.Name, so a null ci throws NullReferenceException before any lookup.
		/// </summary>
		public static string ConvertUICultureIdToLanguageId(CultureInfo ci)
		{
			return ConvertUICultureIdToLanguageId(ci.Name);
		}

		
		/// <summary>
		/// Unlike the phone id lookup, this has no CultureInfo fallback. A culture missing from the
		/// table and a row with a null help id, such as bg-BG, both yield null.
		/// </summary>
		public static string ConvertUICultureIdToPCSuiteHelpId(string uiCulture)
		{
			foreach(LanguageIdConversion l in conversionMap)
			{
				if(String.Compare(uiCulture, l.CultureId, StringComparison.OrdinalIgnoreCase) == 0)
					return l.HelpfileLangId;
			}
			
			return null;
		}

		public static string ConvertUICultureIdToPCSuiteHelpId(CultureInfo ci)
		{
			return ConvertUICultureIdToPCSuiteHelpId(ci.Name);
		}

		/// <summary>
		/// Reverse lookup by phone id, ignoring case, where the first matching row wins. For
		/// example, de becomes de-DE and en-us becomes en-US, while an id with no row, such as eo,
		/// is returned as given.
		/// </summary>
		public static string ConvertLanguageIdToUICultureId(string strLanguage)
		{
			foreach(LanguageIdConversion l in conversionMap)
			{
				if(String.Compare(strLanguage, l.LanguageId, StringComparison.OrdinalIgnoreCase) == 0)
					return l.CultureId;
			}

			return strLanguage;
		}
	}

	/// <summary>
	/// One immutable row of the conversion table: the constructor takes the culture id first, then
	/// the phone id, then the help id, which may be null.
	/// </summary>
	class LanguageIdConversion
	{
		private string m_languageId;
		private string m_cultureId;
		private string m_helpId;

		public LanguageIdConversion(string cultureId, string languageId, string helpId)
		{
			m_cultureId = cultureId;
			m_languageId = languageId;
			m_helpId = helpId;
		}

		public string LanguageId
		{
			get{ return m_languageId; }
		}

		public string CultureId
		{
			get{ return m_cultureId; }
		}

		public string HelpfileLangId
		{
			get{ return m_helpId; }
		}
	}
}
