/*
 * Keeps the photo application's user options in memory and loads or stores them in the current
 * user's registry hive, under the application's Software key. The options are search switches,
 * delete-from-disk, coordinate format, image and video sync folders, sub-folder removal and one
 * flag for each map category. Init fills the fields from the Options key and from the Views key,
 * and SaveData writes them back. The map categories are read and written only when the Views flag
 * for enhanced map features is exactly 1. Only the DeleteAlsoFromDisk and RemoveSubFolders setters
 * save on their own, so after changing any other property a caller must call SaveData.
 * SetMapCategories raises OptionChanged, but only under that same Views flag.
 */
using System;
using Microsoft.Win32;

namespace Nokia.NokiaPhotos.ClassLibrary
{
    /// <summary>
    ///     This class handles NPPhone options
    /// </summary>
    public class NPOptionsController
    {
        // constants
        #region

        private const string NP_REGVAL_OPTIONS_ROOT = "Options";
        /// <summary>
        /// Value names inside the Options key. They are the names already stored in the registry,
        /// so renaming one makes existing settings unreadable and leaves the old value behind.
        /// </summary>
        private const string NP_REGVAL_OPTIONS_SEARCH_CALENDAR_ENTRIES = "SearchCalendarEntries";
        private const string NP_REGVAL_OPTIONS_SEARCH_PHONEBOOK_ENTRIES = "SearchPhonebookEntries";
        private const string NP_REGVAL_OPTIONS_DELETE_ALSO_FROM_DISK = "DeleteAlsoFromDisk";
        private const string NP_REGVAL_OPTIONS_COORDINATE_FORMAT = "CoordinateFormat";
        private const string NP_REGVAL_OPTIONS_SYNC_IMAGE_FOLDER = "SyncImageFolder";
        private const string NP_REGVAL_OPTIONS_SYNC_VIDEO_FOLDER = "SyncVideoFolder";

        /// <summary>
        /// Value for RemoveSubFolders, stored as a DWord in the Options key beside the other flags.
        /// </summary>
        private const string NP_REGVAL_OPTIONS_REMOVE_SUB_FOLDERS = "RemoveSubFolders";

        /// <summary>
        /// Subkey under the Options key that holds one DWord for each map category. It is only
        /// opened or created when MapEnhancedFeatures is set.
        /// </summary>
        private const string NP_REGVAL_MAP_CATEGORIES_ROOT = "MapCategories";

        /// <summary>
        /// A sibling of the Options key rather than a child of it. This class only reads from it
        /// and never writes it.
        /// </summary>
        private const string NP_REGVAL_WND_SETTINGS_ROOT = "Views";
        /// <summary>
        /// A DWord in the Views key. Only the value 1 turns the map category handling on.
        /// </summary>
        private const string NP_REGVAL_WND_MAP_ENHANCEDFEATURES = "MapEnhancedFeatures";

        /// <summary>
        /// Value names in the MapCategories subkey. Several differ from their constant names, for
        /// example BarsPubs, Casino and Sports, and the stored spelling is what counts when reading
        /// and writing.
        /// </summary>
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_AIRPORT = "Airport";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_AMUSEMENTPARKS = "AmusementParks";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_ATTRACTIONS = "Attractions";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_ATTHEWATER = "AtTheWater";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_BARSANDPUBS = "BarsPubs";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_BUSINESSES = "Businesses";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CAMPING = "Camping";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CARDEALER = "CarDealer";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CARRENTAL = "CarRental";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CARREPAIR = "CarRepair";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CASHDISPENSER = "CashDispenser";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CASINOS = "Casino";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CINEMA = "Cinema";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_EDUCATION = "Education";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_FAIRS = "Fairs";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_FERRIES = "Ferries";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_GOLFCOURSE = "GolfCourse";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_GOVERNMENT = "Government";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_HOSPITAL = "Hospital";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_HOTELS = "Hotel";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_LIBRARY = "Library";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_MALLS = "Mall";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_MUSEUMS = "Museum";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_PARKING = "Parking";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_PETROLSTATION = "PetrolStation";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_POLICE = "Police";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_POSTOFFICE = "PostOffice";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_PUBLICTRANSPORT = "PublicTransport";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RAILWAYSTATION = "RailwayStation";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RECREATION = "Recreation";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RELIGION = "Religion";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RESTAREA = "RestArea";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RESTAURANTS = "Restaurant";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_SHOPS = "Shop";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_SPORTSFACILITIES = "Sports";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_STADIUM = "Stadium";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_THEATRE = "Theatre";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_TOURISTINFO = "TouristInfo";
        private const string NP_REGVAL_MAP_CATEGORIES_CATEGORIES_ZOO = "Zoo";
        #endregion

        // private members
        private bool _searchCalEntries = true;
        /// <summary>
        /// Defaults to true before Init, the same way a missing registry value is read.
        /// </summary>
        private bool _searchPhonebookEntries = true;
        /// <summary>
        /// Assigned directly in ReadFromRegistry so that loading does not go through the saving
        /// setter.
        /// </summary>
        private bool _deleteAlsoFromDisk;
        /// <summary>
        /// Starts at DegreesOnly (1), the same value ReadFromRegistry uses when the registry has
        /// none.
        /// </summary>
        private ENPCoordinateFormat _coordinateFormat = ENPCoordinateFormat.DegreesOnly;
        /// <summary>
        /// An empty or blank value means "not chosen". The getter replaces it with the system
        /// Pictures folder the first time it is read.
        /// </summary>
        private string _syncImageFolder = "";
        /// <summary>
        /// An empty or blank value makes the getter substitute the path from
        /// NPUtilities.GetMyVideosPath.
        /// </summary>
        private string _syncVideoFolder = "";
        /// <summary>
        /// Set only by ReadFromRegistry from the Views key and never written back. It decides
        /// whether the map categories are loaded and saved and whether SetMapCategories raises its
        /// event.
        /// </summary>
        private bool MapEnhancedFeatures;
        /// <summary>
        /// Per-category map flags. Every one starts false; after loading, only the petrol station
        /// and police flags default to true when their value is missing.
        /// </summary>
        private bool _attractions;
        private bool _amusementparks;
        private bool _airport;
        private bool _atwater;
        private bool _barspubs;
        private bool _businesses;
        private bool _camping;
        private bool _cardealer;
        private bool _carrental;
        private bool _carrepair;
        private bool _cashdispenser;
        private bool _casino;
        private bool _cinema;
        private bool _education;
        private bool _fairs;
        private bool _ferries;
        private bool _golf;
        private bool _government;
        private bool _hospital;
        private bool _hotel;
        private bool _library;
        private bool _malls;
        private bool _museum;
        private bool _parking;
        private bool _petrol;
        private bool _police;
        private bool _postoffice;
        private bool _publictransport;
        private bool _railwaystation;
        private bool _recreation;
        private bool _religion;
        private bool _restarea;
        private bool _restaurant;
        private bool _shop;
        private bool _sports;
        private bool _stadium;
        private bool _theatre;
        private bool _touristInfo;
        private bool _zoo;
        /// <summary>
        /// Changed through RemoveSubFolders, which saves on change, or directly by
        /// ReadFromRegistry, which does not.
        /// </summary>
        private bool m_bRemoveSubFolders = false;

        /// <summary>
        /// Loads nothing. The fields keep their initial values until Init is called.
        /// </summary>
        public NPOptionsController()
        {
        }

        // public delegates

        public delegate void OptionChangedDelegate();

        // public events
        public event OptionChangedDelegate OptionChanged;

        // public lists
        public enum ENPCoordinateFormat
        {
            /// <summary>
            /// These integers are what is stored in the CoordinateFormat DWord, so changing a
            /// number changes the meaning of values users already have saved.
            /// </summary>
            DegreesOnly = 1,
            DegMin = 2,
            DegMinSec = 3,
            /// <summary>
            /// Decimal has the same value as DegreesOnly (1). The two cannot be told apart once
            /// stored or compared.
            /// </summary>
            Decimal = DegreesOnly
        };

        /// <summary>
        ///     Saves options to the registry
        /// </summary>
        public void SaveData()
        {
            // The bool returned by WriteToRegistry is dropped, so a failed save gives the caller
            // no signal.
            WriteToRegistry();
        }

        /// <summary>
        ///     Read options from the registry, if present
        /// </summary>
        public void Init()
        {
            // The success flag from ReadFromRegistry is dropped. If the Options key does not
            // exist, every field keeps its current value.
            ReadFromRegistry();
        }

        /// <summary>
        ///     Shoud the Nokia Photos search calendar entries for location data
        /// </summary>
        public bool SearchCalendarEntries
        {
            get => _searchCalEntries;
            // The setter only changes memory. The value reaches the registry only at the next
            // SaveData, or when one of the auto-saving setters fires.
            set => _searchCalEntries = value;
        }

        /// <summary>
        ///     Shoud Nokia Photos search phonebook entries for location data
        /// </summary>
        public bool SearchPhonebookEntries
        {
            get => _searchPhonebookEntries;
            set => _searchPhonebookEntries = value;
        }

        /// <summary>
        ///     Should Nokia Photos remove photos also from disk
        /// </summary>
        public bool DeleteAlsoFromDisk
        {
            get => _deleteAlsoFromDisk;
            set
            {
                // The old value is kept so the registry is written only on a real change. Setting
                // true when it is already true writes nothing.
                bool bOld = _deleteAlsoFromDisk;
                _deleteAlsoFromDisk = value;

                if (bOld != _deleteAlsoFromDisk)
                {
                    // Saves the whole option set, not just this value. Any pending in-memory
                    // changes to other properties are persisted at the same moment.
                    SaveData();
                }
            }
        }

        public bool RemoveSubFolders
        {
            get => m_bRemoveSubFolders;
            set
            {
                // Same rule as DeleteAlsoFromDisk: the field is updated and everything is saved
                // only when the value actually differs.
                if (value != m_bRemoveSubFolders)
                {
                    m_bRemoveSubFolders = value;
                    SaveData();
                }
            }
        }

        /// <summary>
        ///     Coordinate format
        /// </summary>
        public ENPCoordinateFormat CoordinateFormat
        {
            get => _coordinateFormat;
            // Takes any enum value without a range check and does not save by itself.
            set => _coordinateFormat = value;
        }

        public string SyncImageFolder
        {
            get
            {
                // A null, empty or whitespace-only path is replaced here with the Pictures folder.
                // The replacement is stored in the field, so the next save writes that concrete
                // path.
                if (_syncImageFolder == null || _syncImageFolder.Trim().Length < 1)
                {
                    _syncImageFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                }

                return _syncImageFolder;
            }
            set
            {
                try
                {
                    // Null and empty strings are ignored and the previous folder stays. A
                    // whitespace-only string is accepted, but the getter then swaps it for the
                    // default.
                    if (value != null && value.Length > 0)
                    {
                        _syncImageFolder = value;
                    }
                }
                catch (Exception)
                {
                    _syncImageFolder = null;
                }
            }
        }

        public string SyncVideoFolder
        {

            get
            {
                // Same fallback as the image folder. The default path comes from
                // NPUtilities.GetMyVideosPath and is cached in the field.
                if (_syncVideoFolder == null || _syncVideoFolder.Trim().Length < 1)
                {
                    _syncVideoFolder = NPUtilities.GetMyVideosPath();
                }

                return _syncVideoFolder;
            }

            set
            {
                try
                {
                    // An empty value, which is what ReadFromRegistry passes when the registry
                    // value is missing, leaves the current folder unchanged.
                    if (value != null && value.Length > 0)
                    {
                        _syncVideoFolder = value;
                    }
                }
                catch (Exception)
                {
                    _syncVideoFolder = null;
                }
            }
        }

        /// <summary>
        /// This and the following MapCategory properties only hold the flag in memory. They are
        /// loaded and saved only when MapEnhancedFeatures is true; otherwise changes made here are
        /// lost at exit.
        /// </summary>
        public bool MapCategoryAttractions
        {
            get => _attractions;
            set => _attractions = value;
        }

        public bool MapCategoryAmusementParks
        {
            get => _amusementparks;
            set => _amusementparks = value;
        }

        public bool MapCategoryAirport
        {
            get => _airport;
            set => _airport = value;
        }

        public bool MapCategoryAtTheWater
        {

            get => _atwater;
            set => _atwater = value;
        }

        public bool MapCategoryBarsAndPubs
        {

            get => _barspubs;
            set => _barspubs = value;
        }

        public bool MapCategoryBusinesses
        {

            get => _businesses;
            set => _businesses = value;
        }

        public bool MapCategoryCamping
        {
            get => _camping;
            set => _camping = value;
        }

        public bool MapCategoryCarDealer
        {

            get => _cardealer;
            set => _cardealer = value;
        }

        public bool MapCategoryCarRental
        {

            get => _carrental;
            set => _carrental = value;
        }

        public bool MapCategoryCarRepair
        {

            get => _carrepair;
            set => _carrepair = value;
        }

        public bool MapCategoryCashDispenser
        {

            get => _cashdispenser;
            set => _cashdispenser = value;
        }

        public bool MapCategoryCasino
        {
            get => _casino;
            set => _casino = value;
        }

        public bool MapCategoryCinema
        {
            get => _cinema;
            set => _cinema = value;
        }

        public bool MapCategoryEducation
        {
            get => _education;
            set => _education = value;
        }

        public bool MapCategoryFairs
        {

            get => _fairs;
            set => _fairs = value;
        }

        public bool MapCategoryFerries
        {

            get => _ferries;
            set => _ferries = value;
        }

        public bool MapCategoryGolfCourse
        {
            get => _golf;
            set => _golf = value;
        }

        public bool MapCategoryGovernment
        {

            get => _government;
            set => _government = value;
        }

        public bool MapCategoryHospital
        {

            get => _hospital;
            set => _hospital = value;
        }

        public bool MapCategoryHotel
        {
            get => _hotel;
            set => _hotel = value;
        }

        public bool MapCategoryLibrary
        {

            get => _library;
            set => _library = value;
        }

        public bool MapCategoryMalls
        {
            get => _malls;
            set => _malls = value;
        }

        public bool MapCategoryMuseum
        {

            get => _museum;
            set => _museum = value;
        }

        public bool MapCategoryParking
        {

            get => _parking;
            set => _parking = value;
        }

        public bool MapCategoryPetrolStation
        {

            get => _petrol;
            set => _petrol = value;
        }

        public bool MapCategoryPolice
        {

            get => _police;
            set => _police = value;
        }

        public bool MapCategoryPostOffice
        {


            get => _postoffice;
            set => _postoffice = value;
        }

        public bool MapCategoryPublicTransport
        {

            get => _publictransport;
            set => _publictransport = value;
        }

        public bool MapCategoryRailwayStation
        {

            get => _railwaystation;
            set => _railwaystation = value;
        }

        public bool MapCategoryRecreation
        {

            get => _recreation;
            set => _recreation = value;
        }

        public bool MapCategoryReligion
        {

            get => _religion;
            set => _religion = value;
        }

        public bool MapCategoryRestArea
        {


            get => _restarea;
            set => _restarea = value;
        }

        public bool MapCategoryRestaurant
        {

            get => _restaurant;
            set => _restaurant = value;
        }

        public bool MapCategoryShop
        {

            get => _shop;
            set => _shop = value;
        }

        public bool MapCategorySports
        {

            get => _sports;
            set => _sports = value;
        }

        public bool MapCategoryStadium
        {


            get => _stadium;
            set => _stadium = value;
        }

        public bool MapCategoryTheatre
        {

            get => _theatre;
            set => _theatre = value;
        }

        public bool MapCategoryTouristInfo
        {

            get => _touristInfo;
            set => _touristInfo = value;
        }

        public bool MapCategoryZoo
        {
            get => _zoo;
            set => _zoo = value;
        }

        public void SetMapCategories()
        {
            // Raises the event only when someone has subscribed and enhanced map features were
            // switched on by the Views key. Without that flag, calling this does nothing.
            if (OptionChanged != null && MapEnhancedFeatures)
            {
                OptionChanged();
            }
        }

        // private methods

        private bool ReadFromRegistry() {
            try
            {
                // The Options key is opened with write access even though this method only reads
                // from it.
                RegistryKey oRK =
                    Registry.CurrentUser.OpenSubKey(
                        "Software\\Nokia\\NokiaPhotos\\" + NP_REGVAL_OPTIONS_ROOT,
                        true);
                // With no Options key, nothing is loaded, including the Views flag, and the method
                // reports false. All fields keep their defaults.
                if (oRK == null)
                {
                    // no registry values found
                    return false;
                }

                //read the private view options
                RegistryKey viewsKey =
                    Registry.CurrentUser.OpenSubKey(
                        "Software\\Nokia\\NokiaPhotos\\" +
                        NP_REGVAL_WND_SETTINGS_ROOT, true);
                // If the Views key is missing, MapEnhancedFeatures keeps its current value, which
                // is false on a new instance.
                if (viewsKey != null)
                {
                    // Only exactly 1 enables the feature. A stored 2 reads as false, while the
                    // flags below treat any non-zero value as true.
                    this.MapEnhancedFeatures = (int)viewsKey.GetValue(NP_REGVAL_WND_MAP_ENHANCEDFEATURES, 0) == 1;
                }

                // A missing value defaults to 1, so both search options read as true; a stored 0
                // turns them off. A value that is not an integer kind fails the cast and ends the
                // whole read.
                SearchCalendarEntries = (int)oRK.GetValue(NP_REGVAL_OPTIONS_SEARCH_CALENDAR_ENTRIES, 1) != 0;
                SearchPhonebookEntries = (int)oRK.GetValue(NP_REGVAL_OPTIONS_SEARCH_PHONEBOOK_ENTRIES, 1) != 0;
                // Written to the field rather than the property, because the property setter would
                // call SaveData in the middle of loading whenever the value changed.
                _deleteAlsoFromDisk = (int)oRK.GetValue(NP_REGVAL_OPTIONS_DELETE_ALSO_FROM_DISK, 0) != 0;
                // The boxed integer is unboxed straight to the enum with no range check. A stored
                // 3 becomes DegMinSec, a missing value becomes DegreesOnly, and a stored 7 is kept
                // as an undefined enum value.
                CoordinateFormat = (ENPCoordinateFormat)oRK.GetValue(NP_REGVAL_OPTIONS_COORDINATE_FORMAT, (int)ENPCoordinateFormat.DegreesOnly);
                // A missing value arrives as "", which the setter ignores. The folder then stays
                // as it was and the getter supplies the default path when asked.
                this.SyncImageFolder = (string)oRK.GetValue(NP_REGVAL_OPTIONS_SYNC_IMAGE_FOLDER, "");
                this.SyncVideoFolder = (string)oRK.GetValue(NP_REGVAL_OPTIONS_SYNC_VIDEO_FOLDER, "");
                // Written to the field directly for the same reason as _deleteAlsoFromDisk: to
                // avoid a save during loading.
                m_bRemoveSubFolders = (int)oRK.GetValue(NP_REGVAL_OPTIONS_REMOVE_SUB_FOLDERS, 0) != 0;

                // Category flags are read only under the enhanced map flag. Otherwise they keep
                // whatever values are already in memory.
                if (this.MapEnhancedFeatures)
                {
                    oRK = Registry.CurrentUser.OpenSubKey(
                            "Software\\Nokia\\NokiaPhotos\\" +
                                NP_REGVAL_OPTIONS_ROOT + "\\" + NP_REGVAL_MAP_CATEGORIES_ROOT, true);
                    // If the MapCategories subkey does not exist yet, the categories keep their
                    // current values and the read still counts as a success.
                    if (oRK != null)
                    {
                        // Each category is on when its DWord is non-zero. A missing value defaults
                        // to 0, which means off.
                        MapCategoryAirport = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_AIRPORT, 0) != 0;
                        MapCategoryAmusementParks =
                            (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_AMUSEMENTPARKS, 0) != 0;
                        MapCategoryAtTheWater =
                            (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_ATTHEWATER, 0) != 0;
                        MapCategoryAttractions =
                            (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_ATTRACTIONS, 0) != 0;
                        MapCategoryBarsAndPubs =
                            (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_BARSANDPUBS, 0) != 0;
                        MapCategoryBusinesses = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_BUSINESSES, 0) != 0;
                        MapCategoryCamping = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CAMPING, 0) != 0;
                        MapCategoryCarDealer = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CARDEALER, 0) != 0;
                        MapCategoryCarRental = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CARRENTAL, 0) != 0;
                        MapCategoryCarRepair = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CARREPAIR, 0) != 0;
                        MapCategoryCashDispenser =
                            (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CASHDISPENSER, 0) != 0;
                        MapCategoryCasino = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CASINOS, 0) != 0;
                        MapCategoryCinema = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CINEMA, 0) != 0;
                        MapCategoryEducation = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_EDUCATION, 0) != 0;
                        MapCategoryFairs = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_FAIRS, 0) != 0;
                        MapCategoryFerries = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_FERRIES, 0) != 0;
                        MapCategoryGolfCourse = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_GOLFCOURSE, 0) != 0;
                        MapCategoryGovernment = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_GOVERNMENT, 0) != 0;
                        MapCategoryHospital = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_HOSPITAL, 0) != 0;
                        MapCategoryHotel = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_HOTELS, 0) != 0;
                        MapCategoryLibrary = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_LIBRARY, 0) != 0;
                        MapCategoryMalls = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_MALLS, 0) != 0;
                        MapCategoryMuseum = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_MUSEUMS, 0) != 0;
                        MapCategoryParking = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_PARKING, 0) != 0;
                        // Unlike the other categories, a missing PetrolStation value defaults to
                        // 1, so the flag reads as on until a 0 is saved.
                        MapCategoryPetrolStation =
                            (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_PETROLSTATION, 1) != 0;
                        // Police also defaults to on when its value is missing.
                        MapCategoryPolice = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_POLICE, 1) != 0;
                        MapCategoryPostOffice = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_POSTOFFICE, 0) != 0;
                        MapCategoryPublicTransport =
                            (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_PUBLICTRANSPORT, 0) != 0;
                        MapCategoryRailwayStation =
                            (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RAILWAYSTATION, 0) != 0;
                        MapCategoryRecreation = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RECREATION, 0) != 0;
                        MapCategoryReligion = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RELIGION, 0) != 0;
                        MapCategoryRestArea = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RESTAREA, 0) != 0;
                        MapCategoryRestaurant =
                            (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RESTAURANTS, 0) != 0;
                        MapCategoryShop = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_SHOPS, 0) != 0;
                        MapCategorySports =
                            (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_SPORTSFACILITIES, 0) != 0;
                        MapCategoryStadium = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_STADIUM, 0) != 0;
                        MapCategoryTheatre = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_THEATRE, 0) != 0;
                        MapCategoryTouristInfo =
                            (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_TOURISTINFO, 0) != 0;
                        MapCategoryZoo = (int)oRK.GetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_ZOO, 0) != 0;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception stops the read partway through. Fields assigned before the failure
                // keep their new values, and later ones keep their old values.
                return false;
            }

            return true;
        }

        private bool WriteToRegistry() {
            try
            {
                // Makes sure the application's base key exists before the Options key is opened or
                // created under it.
                RegistryKey oRK =
                    Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos",
                        true);
                if (oRK == null)
                {
                    oRK = Registry.CurrentUser.CreateSubKey("Software\\Nokia\\NokiaPhotos");
                }

                // The variable is reused for the Options key, which receives every general option
                // below.
                oRK =
                    Registry.CurrentUser.OpenSubKey(
                        "Software\\Nokia\\NokiaPhotos\\" + NP_REGVAL_OPTIONS_ROOT,
                        true);
                if (oRK == null)
                {
                    // CreateSubKey builds any missing keys along the path and returns a writable
                    // key, so oRK is never null past this point unless it throws.
                    oRK =
                        Registry.CurrentUser.CreateSubKey("Software\\Nokia\\NokiaPhotos\\" + NP_REGVAL_OPTIONS_ROOT);
                }

                // A bool given with the DWord kind is converted to an integer, so true is stored
                // as 1 and false as 0. ReadFromRegistry turns these back with its non-zero test.
                oRK.SetValue(NP_REGVAL_OPTIONS_SEARCH_CALENDAR_ENTRIES, SearchCalendarEntries,
                    RegistryValueKind.DWord);
                oRK.SetValue(NP_REGVAL_OPTIONS_SEARCH_PHONEBOOK_ENTRIES, SearchPhonebookEntries,
                    RegistryValueKind.DWord);
                oRK.SetValue(NP_REGVAL_OPTIONS_DELETE_ALSO_FROM_DISK, DeleteAlsoFromDisk, RegistryValueKind.DWord);
                // The enum is converted to its underlying integer: DegMin is stored as 2, and
                // Decimal is stored as 1, the same as DegreesOnly.
                oRK.SetValue(NP_REGVAL_OPTIONS_COORDINATE_FORMAT, CoordinateFormat, RegistryValueKind.DWord);
                // Goes through the getter, so a blank folder is written as the default Pictures
                // path rather than as an empty string.
                oRK.SetValue(NP_REGVAL_OPTIONS_SYNC_IMAGE_FOLDER, SyncImageFolder, RegistryValueKind.String);
                oRK.SetValue(NP_REGVAL_OPTIONS_SYNC_VIDEO_FOLDER, SyncVideoFolder, RegistryValueKind.String);
                // Uses the field directly; it is stored as 1 or 0 like the other flags.
                oRK.SetValue(NP_REGVAL_OPTIONS_REMOVE_SUB_FOLDERS, m_bRemoveSubFolders, RegistryValueKind.DWord);

                // Categories are written only when the enhanced map flag was loaded as 1. Since
                // this class never sets that flag itself, changes to categories are not saved on
                // an instance whose flag was never loaded.
                if (this.MapEnhancedFeatures) {
                    oRK = Registry.CurrentUser.OpenSubKey(
                            "Software\\Nokia\\NokiaPhotos\\" +
                                NP_REGVAL_OPTIONS_ROOT + "\\" + NP_REGVAL_MAP_CATEGORIES_ROOT, true);
                    // The MapCategories subkey is created the first time categories are saved.
                    if (oRK == null)
                    {
                        oRK =
                            Registry.CurrentUser.CreateSubKey("Software\\Nokia\\NokiaPhotos\\" + NP_REGVAL_OPTIONS_ROOT +
                                                              "\\" + NP_REGVAL_MAP_CATEGORIES_ROOT);
                    }

                    // Each category is written as a DWord of 1 or 0, under the value names that
                    // ReadFromRegistry reads.
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_AIRPORT, MapCategoryAirport,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_AMUSEMENTPARKS,
                                 MapCategoryAmusementParks, RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_ATTRACTIONS,
                                 MapCategoryAttractions, RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_ATTHEWATER, MapCategoryAtTheWater,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_BARSANDPUBS, MapCategoryBarsAndPubs,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_BUSINESSES, MapCategoryBusinesses,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CAMPING, MapCategoryCamping,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CARDEALER, MapCategoryCarDealer,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CARRENTAL, MapCategoryCarRental,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CARREPAIR, MapCategoryCarRepair,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CASHDISPENSER, MapCategoryCashDispenser,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CASINOS, MapCategoryCasino,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_CINEMA, MapCategoryCinema,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_EDUCATION, MapCategoryEducation,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_FAIRS, MapCategoryFairs,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_FERRIES, MapCategoryFerries,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_GOLFCOURSE, MapCategoryGolfCourse,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_GOVERNMENT, MapCategoryGovernment,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_HOSPITAL, MapCategoryHospital,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_HOTELS, MapCategoryHotel,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_LIBRARY, MapCategoryLibrary,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_MALLS, MapCategoryMalls,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_MUSEUMS, MapCategoryMuseum,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_PARKING, MapCategoryParking,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_PETROLSTATION,
                                 MapCategoryPetrolStation, RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_POLICE, MapCategoryPolice,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_POSTOFFICE, MapCategoryPostOffice,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_PUBLICTRANSPORT,
                                 MapCategoryPublicTransport, RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RAILWAYSTATION,
                                 MapCategoryRailwayStation, RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RECREATION, MapCategoryRecreation,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RELIGION, MapCategoryReligion,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RESTAREA, MapCategoryRestArea,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_RESTAURANTS, MapCategoryRestaurant,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_SHOPS, MapCategoryShop,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_SPORTSFACILITIES, MapCategorySports,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_STADIUM, MapCategoryStadium,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_THEATRE, MapCategoryTheatre,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_TOURISTINFO, MapCategoryTouristInfo,
                                 RegistryValueKind.DWord);
                    oRK.SetValue(NP_REGVAL_MAP_CATEGORIES_CATEGORIES_ZOO, MapCategoryZoo, RegistryValueKind.DWord);
                }
            }
            catch (Exception)
            {
                // Any exception, such as lacking permission to create a key, ends the save. Values
                // written before the failure stay in the registry, and the caller sees only false.
                return false;
            }

            // True means every value for this pass was written: the general options, plus the
            // categories when the enhanced map flag is on.
            return true;
        }
    }
}
