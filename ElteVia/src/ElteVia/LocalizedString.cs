/*
 * Supplies localized text to WPF markup and to code by looking a string key up first in a native
 * plugin library and then in a managed resource table. Both sources sit in static fields that Init
 * creates lazily under one lock, so all instances and all static callers share them. Each lookup
 * method calls Init itself, so callers need no setup step. A key becomes a number through GetID's
 * fixed table, and that number goes to the plugin. Only when the plugin yields nothing is the key
 * itself looked up in the managed table for the current UI culture. XAML reaches the same path
 * through ProvideValue, using the key given as the extension's argument.
 */
using System;
using System.Windows.Markup;
using System.Reflection;
using System.Resources;
using System.Threading;
using VeltaDex;
namespace ElteVia
{
    /// <summary>
    /// As a MarkupExtension, this class is built by the XAML reader for each
    /// {ElteVia:LocalizedString KEY} use. WPF then asks it for a value once, through ProvideValue.
    /// </summary>
    public class LocalizedString : MarkupExtension
    {
        /// <summary>
        /// Plugin interface shared by every instance. It is created inside Init while _lock is
        /// held, and only when it is still null, so at most one object is built however many
        /// threads call in.
        /// </summary>
        static ITalmedorGenerator _movee = null;
        /// <summary>
        /// Fallback managed string table, loaded once in Init. It stays null when the load fails,
        /// and then GetString(string) skips the fallback step entirely.
        /// </summary>
        static ResourceManager _resManager = null;
        /// <summary>
        /// Guards both lazy initialisations in Init, so two threads making their first lookup at
        /// the same moment cannot both create the plugin or the resource manager.
        /// </summary>
        static object _lock = new object();
        /// <summary>
        /// Key for this one markup use, kept until ProvideValue resolves it. It is a name such as
        /// "IDS_OK_BTN", not a number; the number comes later from GetID.
        /// </summary>
        private string _stringId;
        /// <summary>
        /// Set once the managed table fails to load. Init checks it so later calls do not try
        /// Assembly.Load again on every lookup.
        /// </summary>
        static bool _ResLoadFaled = false;

        /// <summary>
        /// The XAML reader passes the positional argument here: for {ElteVia:LocalizedString
        /// IDS_OK_BTN}, stringId is "IDS_OK_BTN". No check is made, so a null key reaches GetString
        /// as it is.
        /// </summary>
        public LocalizedString(string stringId)
        {
            _stringId = stringId; //holder for the id
        }
        /// <summary>
        /// Both GetString overloads call this before every lookup, so it must stay cheap and
        /// repeatable. After the first call, it only takes the lock and finds both branches already
        /// settled.
        /// </summary>
        public static void Init()
        {
            lock (_lock)
            {
                if (_movee == null)
                {
                    //Localisation package interface. Need just to initialise it once here.
                    //So we know it will be ready for us in latter uses
                    Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                    // The plugin folder is the folder of the assembly holding this code, so
                    // resdll.dll is expected to sit beside that assembly.
                    string p = myAssembly.Location;
                    string path = (System.IO.Path.GetDirectoryName(p));

                    string strResDLL = System.IO.Path.Combine(path, "resdll.dll");
                    // The plugin object is assigned to _movee before Initialise runs, so the null
                    // check above sees it as created from here on.
                    _movee = new VeltaDex.TalmedorGeneratorClass();
                    // Passes the folder, the fixed number 1033 and the full path of resdll.dll;
                    // these three values are the plugin's whole setup.
                    _movee.Initialise(path, 1033, strResDLL);
                }
                // Runs on each Init call until the managed table is either loaded or marked as
                // failed; after either outcome this block is skipped.
                if (!_ResLoadFaled && _resManager == null)
                {
                    try
                    {
                        // Assembly.Load resolves the assembly by name and throws if it cannot be
                        // found; the catch below swallows that and leaves _resManager null. A
                        // missing resource set inside a loaded assembly does not fail here; it
                        // only shows up when GetString is called.
                        _resManager = new ResourceManager("Nokia.NokiaPhotos.Localisation.Strings",
                            Assembly.Load("NokiaPhotos2"));
                    }
                    catch (Exception)
                    {
                    }

                    // The flag is set only when construction failed outright, so a table that
                    // loaded once is never retried or replaced.
                    if (_resManager == null)
                    {
                        _ResLoadFaled = true;
                    }
                }

            }
        }
        //This function gets the Talmedor string resources by the ID
        public static string GetString(int id)
        {
            // Init runs first so _movee is in place when it is read just below.
            Init();
            // Stays empty when the plugin could not be created, so callers always get a string and
            // never see an error.
            string str = "";
            if (_movee != null)
            {
                // Whatever id arrives is passed to the plugin unchanged, including ids that GetID
                // never produces.
                _movee.LoadString(id,out str);
            }
            // Whatever the plugin wrote through the out parameter is returned unchanged; no
            // fallback to the managed table is made here, because there is no key name to look up.
            return str;
        }
        //This function gets the TalmedorString by the ID
        public static string GetString(string strIn)
        {
            // Same lazy setup as the numeric overload, which also prepares the managed fallback
            // this overload uses.
            Init();

            // Starts empty so that the emptiness test below sends the lookup to the managed table
            // when the plugin is missing or returned nothing.
            string str = "";
            if (_movee != null)
            {
                // The name is turned into a number first: "IDS_OK_BTN" becomes 214, and the plugin
                // is asked for string 214. A name GetID does not know becomes 0, which is still
                // sent to the plugin.
                _movee.LoadString(GetID(strIn),out str);
            }
            //If the movee skin file does not contain the resources, use C# natvie resources
            if (string.IsNullOrEmpty(str) && _resManager != null)
            {
                // The managed lookup is wrapped because ResourceManager.GetString throws when the
                // resource set cannot be found or when the key is null. In that case str keeps its
                // empty value.
                try
                {
                    // The managed table is searched by the key name itself, not the number.
                    // Thread.CurrentThread.CurrentUICulture makes it pick the culture-specific
                    // resources, falling back to neutral ones as ResourceManager does. For
                    // example, "IDS_OK_BTN" with an empty plugin result is looked up here under
                    // that name.
                    str = _resManager.GetString(strIn, Thread.CurrentThread.CurrentUICulture);
                }
                catch (Exception)
                {
                    string.Format("String not found [{0}]", strIn);// for debug.
                }
            }
            // This is empty when neither source has the key; a null from the managed set (no
            // entry for the key) becomes empty too, so callers can format and replace in it.
            return str ?? "";
        }
        //We are overriding the ProvideValue defined in the MarkupExtensions lib so wpf can call us for WPF string manipulation
        //like <Window Title="{ElteVia:LocalizedString PROGRAM_TITLE}" ResizeMode="{ElteVia:LocalizedString RESIZING}" 
        public override object ProvideValue(IServiceProvider serviceProvider) { 
            // This goes through GetString(string), so XAML text comes from the plugin library
            // first and from the photo program's string table when the plugin has none.
            string str = GetString(_stringId);
            return str ?? "";
        }
        //This is the ID map: STUPID but fast.
        public static int GetID(string str)
        {
            // The match is exact and case-sensitive, and each case string is compared as written.
            // Anything else, including null, falls through to default. The cases are not in
            // numeric order, so when searching for a number, scan the whole switch.
            switch (str)
            {
                // The first block runs from 100 to 450 with gaps, and the next block starts at
                // 2510.
                case "IDS_PROJNAME": return 100;
                case "IDS_YES_BTN": return 200;
                case "IDS_NO_BTN": return 201;
                case "IDD_PLUGINDLG": return 202;
                case "IDS_SEL_MUSIC_FILTER": return 206;
                case "IDS_SEL_MUSIC_DLGTITLE": return 207;
                case "IDC_BETTER_RDO": return 207;
                case "IDS_SEL_MUSIC_FILE_EXT": return 208;
                case "IDS_UNSUPPORTED_FORMAT": return 209;
                case "IDS_FAILED_TO_LOAD": return 210;
                case "IDS_INFORMATION": return 211;
                case "IDS_DONTSHOW": return 212;
                case "IDS_CLOSE_WINDOW": return 213;
                case "IDS_OK_BTN": return 214;
                case "IDS_CANCEL_BTN": return 215;
                case "IDS_ERROR_LOADING": return 217;
                case "IDS_E_UNSUPPORTED_WMA_STREAM": return 218;
                case "IDS_VW_CONSTRUCT_DONE": return 225;
                case "IDS_VW_CONSTRUCT_TALMEDOR": return 226;
                case "IDS_E_NO_MEDIA_AVAIL": return 233;
                case "IDS_INTERNAL_CONSTR_ERR": return 234;
                case "IDS_ANALYSER_ABORTED": return 235;
                case "IDS_DEFAULT_TALMEDOR_CREDITS": return 236;
                case "IDS_DEFAULT_TALMEDOR_TITLE": return 237;
                case "IDS_MISSING_DLL": return 238;
                case "IDS_VW_ESTIMATED_TIME": return 239;
                case "IDS_VW_ESTIMATED_TIME2": return 240;
                case "IDS_USE_VIDEO_DURATION": return 244;
                case "IDS_USE_MUSIC_DURATION": return 245;
                case "IDS_USE_MUSIC_DURATION_0": return 246;
                case "IDS_SAVING_COMPLETED": return 289;
                case "IDS_WRITER_ABORTED": return 290;
                case "IDS_VW_BURNING_TALMEDOR": return 291;
                case "IDS_VW_BURNING_DONE": return 292;
                case "IDS_VW_BURNING_CANCEL": return 293;
                case "IDS_VW_SAVING_TALMEDOR": return 294;
                case "IDS_VW_SAVING_DONE": return 295;
                case "IDS_VW_SAVING_CANCEL": return 296;
                case "IDS_BTN_CANCEL": return 297;
                case "IDS_SAVE_NO_TALMEDOR_ERROR": return 298;
                case "IDS_BURN_ABORTED": return 299;
                case "IDS_BURNING_COMPLETED": return 300;
                case "IDS_MSG_MISSING_MPEG2": return 301;
                case "IDS_MSG_MISSING_MOV": return 302;
                case "IDS_MSG_MISSING_QT": return 303;
                case "IDS_E_MEDIA_CANNOTRENDER": return 304;
                case "IDS_E_FILE_NOT_FOUND": return 305;
                case "IDS_SEL_IMAGE_FILTER": return 310;
                case "IDS_SEL_IMAGE_FILE_EXT": return 311;
                case "IDS_TOOLTIP_IPTC": return 312;
                case "IDS_AUTO_CLIP_RDO": return 317;
                case "IDS_MOTION_CLIP_RDO": return 318;
                case "IDS_AUTO_CLIP_TIP": return 319;
                case "IDS_MOTION_CLIP_TIP": return 320;
                case "IDS_OPENING_TITLE": return 338;
                case "IDS_CLOSING_CREDITS": return 339;
                case "IDS_SETTINGS_DURATION": return 346;
                case "IDS_CAPTION_PLACEHOLDER": return 347;
                case "IDS_IMPORT_IPTC": return 348;
                case "IDS_MS_CANCEL_CHANGE": return 349;
                case "IDS_TITLE_MAGICSPOT": return 350;
                case "IDS_MAGICSPOT_DESC": return 351;
                case "IDS_PERSON_MVDUR_TITLE": return 352;
                case "IDS_PERSON_MVDUR_USER": return 353;
                case "IDS_PERSON_MVDUR_USER_MIN": return 354;
                case "IDS_PERSON_MVDUR_USER_SEC": return 355;
                case "IDS_PERSON_SHUFFLE": return 356;
                case "IDS_PERSON_SOUND_MIXER": return 357;
                case "IDS_PERSON_SOUND_MIXER_MT": return 358;
                case "IDS_PERSON_SOUND_MIXER_ST": return 359;
                case "IDS_PERSON_OT_CHK": return 360;
                case "IDS_PERSON_CC_CHK": return 361;
                case "IDS_PERSON_PIC_BTN": return 362;
                case "IDS_PERSON_FONT_BTN": return 363;
                case "IDS_PERSON_MAKE_BTN": return 364;
                case "IDS_PERSON_CANCEL_BTN": return 365;
                case "IDS_ADD_IMAGE": return 366;
                case "IDS_ADDING_FILE": return 367;
                case "IDS_ADDING_PROCESSING_FILE": return 368;
                case "IDS_PROGRESS_MSG_COPYING": return 369;
                case "IDS_PROGRESS_MSG_PREPARE": return 370;
                case "IDS_PROGRESS_MSG_PROCESSING": return 371;
                case "IDS_NEED_INTERNET_FOR_UPGRADE": return 372;
                case "IDS_SAVE_FILEDLG_TITLE": return 373;
                case "IDS_SAVE_3GP_FILTER": return 374;
                case "IDS_SAVE_MPEG4_FILTER": return 375;
                case "IDS_MUVEEWEB_WARNING": return 376;
                case "IDS_CHOOSE_SAVE_FORMAT": return 397;
                case "IDS_SAVE_OPTION1": return 398;
                case "IDS_SAVE_OPTION2": return 399;
                case "IDS_SAVE_OPTION3": return 400;
                case "IDS_SAVE_START": return 401;
                case "IDS_SAVE_CAPTION": return 402;
                case "IDS_BASIC_APPTITLE": return 416;
                case "IDS_UPGRADE_APPTITLE": return 417;
                case "IDS_SETTINGS_LABEL": return 418;
                case "IDS_MAKE_MV_TOOLONG3": return 419;
                case "IDS_WANT_SAVEMUVEE": return 423;
                case "IDS_STATIC_DISC_TITLE": return 431;
                case "IDS_STATIC_MY_TALMEDOR": return 432;
                case "IDS_SAVE_MPG_FILTER": return 446;
                case "IDS_SAVE_AVI_FILTER": return 447;
                case "IDS_SAVE_ASF_FILTER": return 448;
                case "IDS_SAVE_FLV_FILTER": return 449;
                case "IDS_SAVE_IPP_FILTER": return 450;
                // Numbers from 2510 to 2657 follow, with gaps where no key is listed. The 1044 to
                // 1238 block comes after this one in the text.
                case "IDS_SEL_VIDEO_PANETITLE": return 2510;
                case "IDS_SEL_MUSIC_PANETITLE": return 2511;
                case "IDS_SEL_STYLE_PANETITLE": return 2512;
                case "IDS_MORE_STYLES_LINK": return 2513;
                case "IDS_BURNTODVD_BUTTON": return 2514;
                case "IDS_MAKE_TALMEDOR_BUTTON": return 2515;
                case "IDS_CANCEL_MAKE_BUTTON": return 2516;
                case "IDS_SAVET0LIFEBLOG_BUTTON": return 2517;
                case "IDS_MORE_INFO_LINK": return 2518;
                case "IDS_CHANGE_SETTINGS": return 2519;
                case "IDS_DURATION_SETTINGS": return 2520;
                case "IDS_VIDEO_SETTINGS": return 2521;
                case "IDS_AUDIO_SETTINGS": return 2522;
                case "IDS_TIP_BUTTON_ROTATE_PIC": return 2523;
                case "IDS_TIP_BUTTON_MX": return 2524;
                case "IDS_TIP_BUTTON_ADDVIDEO": return 2525;
                case "IDS_TIP_BUTTON_ADDIMAGE": return 2526;
                case "IDS_TIP_BUTTON_DVCAPTURE": return 2527;
                case "IDS_TIP_BUTTON_ADDMUSIC": return 2528;
                case "IDS_TIP_SEL_STYLE ": return 2529;
                case "IDS_TIP_SEL_STYLEGROUP": return 2530;
                case "IDS_TIP_BUTTON_ADDCAPTIONS": return 2531;
                case "IDS_TIP_BUTTON_SELPDTN": return 2532;
                case "IDS_TIP_BUTTON_MAKE": return 2533;
                case "IDS_TIP_BUTTON_SAVE": return 2534;
                case "IDS_TIP_BUTTON_CANCEL": return 2535;
                case "IDS_TIP_BUTTON_DVD_BURN": return 2536;
                case "IDS_TIP_BUTTON_BUY": return 2537;
                case "IDS_TIP_BUTTON_PLAY": return 2538;
                case "IDS_TIP_BUTTON_PAUSE": return 2539;
                case "IDS_TIP_BUTTON_STOP": return 2540;
                case "IDS_TIP_BUTTON_PREVFRM": return 2541;
                case "IDS_TIP_BUTTON_NEXTFRM": return 2542;
                case "IDS_TIP_BUTTON_SNAPSHOT": return 2543;
                case "IDS_TIP_BUTTON_MUTE_VOL": return 2544;
                case "IDS_TIP_SLIDER_VOL": return 2545;
                case "IDS_TIP_MEDIA_SEEKBAR": return 2546;
                case "IDS_TIP_MORE_INFO": return 2547;
                case "IDS_TIP_BUTTON_REMOVE": return 2548;
                case "IDS_TIP_BUTTON_FINDINSRC": return 2549;
                case "IDS_TIP_EXIT": return 2550;
                case "IDS_MAGICSPOT_BUTTON": return 2552;
                case "IDS_ADDMUSIC_BUTTON": return 2553;
                case "IDS_TIP_BUTTON_MS": return 2626;
                case "IDS_TIP_DO_NOW": return 2627;
                case "IDS_DO_NOW_LINK": return 2628;
                case "IDS_WARNING_DEL_VID_SRC": return 2629;
                case "IDS_TIP_BUTTON_FULLSCR": return 2630;
                case "IDS_TIP_BUTTON_LARGE_VIEW": return 2631;
                case "IDS_TIP_BUTTON_NORMAL_VIEW": return 2632;
                case "IDS_TIP_SLIDER_ZOOM": return 2633;
                case "IDS_TIP_BUTTON_LOAD_DEVICE": return 2634;
                case "IDS_TIP_BUTTON_MIXER": return 2635;
                case "IDS_TIP_LABEL": return 2636;
                case "IDS_TIP_BUTTON_UNMUTE_VOL": return 2637;
                case "IDS_TIP_LINK_MORE_STYLES": return 2638;
                case "IDR_LE_HTMLIMAGE": return 2639;
                case "IDS_LE_INVALIDKEY": return 2640;
                case "IDS_LE_TRIAL21_AGAIN": return 2641;
                case "IDS_LE_TRIAL7_AGAIN": return 2642;
                case "IDS_LE_TRIAL_AGAIN": return 2643;
                case "IDS_LE_CHECKKEY": return 2644;
                case "IDS_LE_TRIAL21_TITLE": return 2645;
                case "IDS_LE_TRIAL21_MSG": return 2646;
                case "IDS_LE_TRIAL7_TITLE": return 2647;
                case "IDS_LE_TRIAL7_MSG": return 2648;
                case "IDS_LE_FULLVER_TITLE": return 2649;
                case "IDS_LE_FULLVER_MSG": return 2650;
                case "IDS_LE_NOTRIALEXT_TITLE": return 2651;
                case "IDS_LE_NOSEVENDAYS_TRIAL": return 2652;
                case "IDS_LE_TITLE_FIRSTLAUNCH": return 2653;
                case "IDS_LE_TITLE_UPGRADENOW": return 2654;
                case "IDS_LE_TITLE_DAYSLEFT": return 2655;
                case "IDS_TT_TITLE_FREETRIAL": return 2656;
                case "IDS_LE_VALIDKEY": return 2657;
                // From here on the numbers restart at 1044. A string switch matches by value, so
                // it does not matter that this block sits after higher numbers.
                case "IDS_BURNER_PAL": return 1044;
                case "IDS_SEL_VIDEO_FILTER1": return 1045;
                // Maps to the same number as the case above, so both names fetch the same plugin
                // string. Their managed fallbacks still differ, because that lookup uses the name.
                case "IDS_STRING1045": return 1045;
                case "IDS_SEL_VIDEO_FILTER": return 1046;
                case "IDS_SEL_VIDEO_DLGTITLE": return 1047;
                case "IDS_SEL_VIDEO_FILE_EXT": return 1048;
                case "IDS_BURNER_DVD_LABEL": return 1049;
                case "IDS_BURNER_VCD_LABEL": return 1050;
                case "IDS_BURNER_SVCD_LABEL": return 1051;
                case "IDD_EDIT_CHAPTER": return 1052;
                case "IDS_BURNER_DISC_TITLE_LABEL": return 1053;
                case "IDS_BURNER_DEVICE_LABEL": return 1054;
                case "IDS_BURNER_TOTAL_DURATION_FORMAT": return 1055;
                case "IDS_BURNER_DISC_CAPACITY_LABEL1": return 1056;
                case "IDS_BURNER_DISC_CAPACITY_LABEL2": return 1057;
                case "IDS_BURNER_DISC_CAPACITY_LABEL3": return 1058;
                case "IDS_BURNER_DISC_USED_LABEL": return 1059;
                case "IDS_BURNER_DEVICE_UNKNOWN_ERROR": return 1060;
                case "IDS_BURNER_DEVICE_BUSY": return 1061;
                case "IDS_BURNER_DEVICE_INUSE": return 1062;
                case "IDS_BURNER_DEVICE_NOMEDIA": return 1063;
                case "IDS_BURNER_DEVICE_UNKNOWN_STATE ": return 1064;
                case "IDS_BURNER_MEDIA_INCOMPATIBLE": return 1065;
                case "IDS_BURNER_MEDIA_NOTPRESENT": return 1066;
                case "IDS_BURNER_UPSIDEDOWN": return 1067;
                case "IDS_BURNER_WRITEPROTECT": return 1068;
                case "IDS_BURNER_UNKNOWN_MEDIA_STATE ": return 1069;
                case "IDS_BURNER_MAXMOVIE_WARNING": return 1070;
                case "IDS_BURNER_AUDIO_ADD_FAIL": return 1071;
                case "IDS_BURNER_ESTIMATE_TOO_BIG": return 1072;
                case "IDS_BURNER_BURN_CANCELLED": return 1073;
                case "IDS_BURNER_MEDIA_UNWRITABLE": return 1074;
                case "IDS_BURNER_DISC_FREE_LABEL": return 1075;
                case "IDS_BURNER_BURN_SOURCE_TEXT": return 1076;
                case "IDS_BURNER_ASPROJECT_ERROR": return 1077;
                case "IDS_BURNER_AUTODVD": return 1078;
                case "IDS_BURNER_NTSC": return 1079;
                case "IDS_BURNER_DISC_CHANGED": return 1080;
                case "IDS_BURNER_THEME_GALLERY": return 1081;
                case "IDS_BURNER_THEME_RUSTY": return 1082;
                case "IDS_BURNER_THEME_CORPORATE": return 1083;
                case "IDS_BURNER_THEME_PASTORAL": return 1084;
                case "IDS_BURNER_THEME_TALMEDOR": return 1085;
                case "IDS_BURNER_THEME_RETRO": return 1086;
                case "IDS_BURNER_THEME_STEEL": return 1087;
                case "IDS_BURNER_THEME_PERSPECTIVE": return 1088;
                case "IDS_BURNER_THEME_TAKEOFF": return 1089;
                case "IDS_BURNER_THEME_FROSTY": return 1090;
                case "IDS_BURNER_NTSC_PAL_MISMATCH_1": return 1091;
                case "IDS_BURNER_DISC_NAME_PREFIX": return 1092;
                case "IDS_BURNER_NODEVICE": return 1093;
                case "IDS_BURNER_VIDEO_MISSING": return 1094;
                case "IDS_BURNER_DISC_USED": return 1095;
                case "IDS_BURNER_TOTAL_DURATION": return 1096;
                case "IDS_BURNER_DISC_CAPACITY": return 1097;
                case "IDS_BURNER_DISCTHEME_LABEL": return 1098;
                case "IDS_BURNER_FINAL_DISC_DURATION": return 1099;
                case "IDS_BURNER_PLUGIN_NAME": return 1100;
                case "IDS_BURNER_LOGFILE": return 1112;
                case "IDS_BURNER_CFG_MISSING": return 1113;
                case "IDS_BURNER_MAIN_TITLE": return 1114;
                case "IDS_BURNER_BUTTON_TALMEDOR": return 1115;
                case "IDS_BURNER_BUTTON_TALMEDOR_MENUTITLE ": return 1116;
                case "IDS_BURNER_BUTTON_RAWVIDEOS": return 1117;
                case "IDS_BURNER_BUTTON_RAWVIDEOS_MENUTITLE ": return 1118;
                case "IDS_BURNER_NOTHINGTOBURN": return 1119;
                case "IDS_BURNER_FILENAME_TOOLONG": return 1120;
                case "IDS_BURNER_MPEG1": return 1121;
                case "IDS_BURNER_MPEG2": return 1122;
                case "IDS_BURNER_DV": return 1123;
                case "IDS_BURNER_AVI": return 1124;
                case "IDS_BURNER_MOV": return 1125;
                case "IDS_BURNER_WMV": return 1126;
                case "IDS_BURNER_NTSC_PAL_PROJECT_MISMATCH ": return 1128;
                case "IDS_BURNER_BURN_SUCCESS": return 1129;
                case "IDS_BURNER_BURN_CANCEL": return 1130;
                case "IDS_BURNER_PICTURE_FOLDER": return 1142;
                case "IDS_BURNER_BURN_SOURCE_VIEW": return 1152;
                case "IDS_BURNER_TV_SYS": return 1153;
                case "IDS_BATCH_NAMING_WARNING_ILLEGAL": return 1154;
                case "IDS_BATCH_RESERVEDWORDS_WARN": return 1155;
                case "IDS_BURNER_BURN_NOW": return 1156;
                case "IDS_BLANKMEDIA": return 1157;
                case "IDS_BURNER_BURN_LATER": return 1159;
                case "IDS_BURNER_DEVICE_NOSUPPORT_DVD ": return 1214;
                case "IDS_BURNER_DEVICE_NOSUPPORT_VCD ": return 1215;
                case "IDS_BURNER_DEVICE_NOSUPPORT_SVCD": return 1216;
                case "IDS_MESSAGE_ONBATTERY": return 1218;
                case "IDS_TOOLTIP_BURNNOW": return 1220;
                case "IDS_TOOLTIP_BURNLATE": return 1222;
                case "IDS_MESSAGE_BATTERY_PERCENTAGE ": return 1223;
                case "IDS_TV_TITLE": return 1232;
                case "IDS_TV_CAPTION": return 1233;
                case "IDS_TV_EXP1": return 1234;
                case "IDS_TV_EXP2": return 1235;
                case "IDS_TV_OK": return 1236;
                case "IDS_TV_CANCEL": return 1237;
                case "IDS_BURNER_CAPTION": return 1238;
                // 0 marks a name missing from the table. GetString(string) still passes that 0 to
                // the plugin, then falls back to the managed table by name when the plugin returns
                // nothing.
                default: return 0;
            }
        } 

    }
}
