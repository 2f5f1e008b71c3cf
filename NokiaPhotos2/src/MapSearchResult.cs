using System.Linq;
using MapWrapper;

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// The data returned from search
    /// </summary>
    /// <threadsafety>Not thread safe</threadsafety>
    public class MapSearchResult
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MapSearchResult()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="li">The LocationInfo</param>
        /// <param name="coords">The Coordinates</param>
        public MapSearchResult(LocationInfo li, GeoCoordinates coords)
        {
            // If either argument is null, every string field stays "" and every coordinate stays
            // 0.
            if (li != null && coords != null)
            {
                // Fill structure
                _addr_CountryCode = li.get(LocationInfo.Field.LOCATION_INFO_COUNTRY_CODE);
                _addr_ProvinceName = li.get(LocationInfo.Field.LOCATION_INFO_PROVINCE);
                _addr_CountyName = li.get(LocationInfo.Field.LOCATION_INFO_COUNTY);
                _addr_CityName = li.get(LocationInfo.Field.LOCATION_INFO_CITY);
                _addr_PostalCode = li.get(LocationInfo.Field.LOCATION_INFO_POSTAL_CODE);
                _addr_DistrictName = li.get(LocationInfo.Field.LOCATION_INFO_DISTRICT);
                _addr_StreetName = li.get(LocationInfo.Field.LOCATION_INFO_STREET);
                _addr_HouseNumber = li.get(LocationInfo.Field.LOCATION_INFO_HOUSE_NUMBER);
                _addr_BuildingName = li.get(LocationInfo.Field.LOCATION_INFO_BUILDING_NAME);
                _addr_BuildingFloor = li.get(LocationInfo.Field.LOCATION_INFO_BUILDING_FLOOR);
                _addr_BuildingRoom = li.get(LocationInfo.Field.LOCATION_INFO_BUILDING_ROOM);
                _addr_BuildingZone = li.get(LocationInfo.Field.LOCATION_INFO_BUILDING_ZONE);

                _place_Name = li.get(LocationInfo.Field.LOCATION_INFO_PLACE_NAME);
                _place_Category = li.get(LocationInfo.Field.LOCATION_INFO_PLACE_CATEGORY);
                _place_Description = li.get(LocationInfo.Field.LOCATION_INFO_PLACE_DESCRIPTION);
                _place_PhoneNumber = li.get(LocationInfo.Field.LOCATION_INFO_PLACE_PHONE);
                _place_URL = li.get(LocationInfo.Field.LOCATION_INFO_PLACE_URL);
                _place_UID = li.get(LocationInfo.Field.LOCATION_INFO_PLACE_UID);

                _latitude = coords.latitude;
                _longitude = coords.longitude;
                _altitude = coords.altitude;
            }
        }

        /// <summary>
        /// The Latitude
        /// </summary>
        public double Latitude
        {
            get
            {
                return _latitude;
            }
        }

        /// <summary>
        /// The Longitude
        /// </summary>
        public double Longitude
        {
            get
            {
                return _longitude;
            }
        }

        /// <summary>
        /// The Altitude
        /// </summary>
        public double Altitude
        {
            get
            {
                return _altitude;
            }
        }

        /// <summary>
        /// The Address CountryCode
        /// </summary>
        public string Addr_CountryCode
        {
            get
            {
                return _addr_CountryCode;
            }
        }

        /// <summary>
        /// The Address Province Name
        /// </summary>
        public string Addr_ProvinceName
        {
            get
            {
                return _addr_ProvinceName;
            }
        }

        /// <summary>
        /// The Address County Name
        /// </summary>
        public string Addr_CountyName
        {
            get
            {
                return _addr_CountyName;
            }
        }

        /// <summary>
        /// The Address City Name
        /// </summary>
        public string Addr_CityName
        {
            get
            {
                return _addr_CityName;
            }
        }
        
        /// <summary>
        /// The Address District Name
        /// </summary>
        public string Addr_DistrictName
        {
            get
            {
                return _addr_DistrictName;
            }
        }

        /// <summary>
        /// The Address PostalCode
        /// </summary>
        public string Addr_PostalCode
        {
            get
            {
                return _addr_PostalCode;
            }
        }

        /// <summary>
        /// The Address StreetName
        /// </summary>
        public string Addr_StreetName
        {
            get
            {
                return _addr_StreetName;
            }
        }

        /// <summary>
        /// The Address HouseNumber
        /// </summary>
        public string Addr_HouseNumber
        {
            get
            {
                return _addr_HouseNumber;
            }
        }
        
        /// <summary>
        /// The Address Building Name
        /// </summary>
        public string Addr_BuildingName
        {
            get
            {
                return _addr_BuildingName;
            }
        }

        /// <summary>
        /// The Address Building Floor
        /// </summary>
        public string Addr_BuildingFloor
        {
            get
            {
                return _addr_BuildingFloor;
            }
        }

        /// <summary>
        /// The Address Building Room
        /// </summary>
        public string Addr_BuildingRoom
        {
            get
            {
                return _addr_BuildingRoom;
            }
        }

        /// <summary>
        /// The Address Building Zone
        /// </summary>
        public string Addr_BuildingZone
        {
            get
            {
                return _addr_BuildingZone;
            }
        }

        /// <summary>
        /// The Place Name
        /// </summary>
        public string Place_Name
        {
            get
            {
                return _place_Name;
            }
        }

        /// <summary>
        /// The Place Category
        /// </summary>
        public string Place_Category
        {
            get
            {
                return _place_Category;
            }
        }

        /// <summary>
        /// The Place Description
        /// </summary>
        public string Place_Description
        {
            get
            {
                return _place_Description;
            }
        }

        /// <summary>
        /// The Place Phone Number
        /// </summary>
        public string Place_PhoneNumber
        {
            get
            {
                return _place_PhoneNumber;
            }
        }

        /// <summary>
        /// The Place URL
        /// </summary>
        public string Place_URL
        {
            get
            {
                return _place_URL;
            }
        }

        /// <summary>
        /// The Place UID
        /// </summary>
        public string Place_UID
        {
            get
            {
                return _place_UID;
            }
        }

        /// <summary>
        /// The formatted Address information with only up to the street. Postalcode, city and street included.
        /// </summary>
        public string FormattedAddressStreet
        {
            get
            {
                string name = "";                                   // Build name
                // Builds the address as "postal city, street", skipping empty parts along with
                // their separators. For example, "00100", "Helsinki" and "Main St" give "00100
                // Helsinki, Main St".
                if (_addr_PostalCode != "")
                {
                    name += _addr_PostalCode;
                }
                if (_addr_CityName != "")
                {
                    if (name != "")
                        name += " ";
                    name += _addr_CityName;
                }
                if (_addr_StreetName != "")
                {
                    if (name != "")
                        name += ", ";
                    name += _addr_StreetName;
                }
                return name;
            }
        }

        /// <summary>
        /// The formatted Address information without anything other than Postalcode, city and street and optional housenumber included.
        /// </summary>
        public string FormattedAddress
        {
            get
            {
                string name = FormattedAddressStreet;
                // Appends the house number after a comma, for example "00100 Helsinki, Main St,
                // 5". The separator is skipped when the street part is empty.
                if (_addr_HouseNumber != "")                    // Housenumber
                {
                    if (name != "")
                        name += ", ";
                    name += _addr_HouseNumber;
                }
                return name;
            }
        }

        
        /// <summary>
        /// The Latitude
        /// </summary>
        private double _latitude;

        /// <summary>
        /// The Longitude
        /// </summary>
        private double _longitude;

        /// <summary>
        /// The Altitude
        /// </summary>
        private double _altitude;

        /// <summary>
        /// The Address CountryCode
        /// </summary>
        private string _addr_CountryCode = "";

        /// <summary>
        /// The Address Province Name
        /// </summary>
        private string _addr_ProvinceName = "";

        /// <summary>
        /// The Address County Name
        /// </summary>
        private string _addr_CountyName = "";

        /// <summary>
        /// The Address City Name
        /// </summary>
        private string _addr_CityName = "";

        /// <summary>
        /// The Address District Name
        /// </summary>
        private string _addr_DistrictName = "";

        /// <summary>
        /// The Address PostalCode
        /// </summary>
        private string _addr_PostalCode = "";

        /// <summary>
        /// The Address StreetName
        /// </summary>
        private string _addr_StreetName = "";

        /// <summary>
        /// The Address HouseNumber
        /// </summary>
        private string _addr_HouseNumber = "";

        /// <summary>
        /// The Address Building Name
        /// </summary>
        private string _addr_BuildingName = "";
        
        /// <summary>
        /// The Address Building Floor
        /// </summary>
        private string _addr_BuildingFloor = "";
        
        /// <summary>
        /// The Address Building Room
        /// </summary>
        private string _addr_BuildingRoom = "";
        
        /// <summary>
        /// The Address Building Zone
        /// </summary>
        private string _addr_BuildingZone = "";

        /// <summary>
        /// The Place Name
        /// </summary>
        private string _place_Name = "";

        /// <summary>
        /// The Place Category
        /// </summary>
        private string _place_Category = "";

        /// <summary>
        /// The Place Description
        /// </summary>
        private string _place_Description = "";

        /// <summary>
        /// The Place Phone Number
        /// </summary>
        private string _place_PhoneNumber = "";

        /// <summary>
        /// The Place URL
        /// </summary>
        private string _place_URL = "";

        /// <summary>
        /// The Place UID
        /// </summary>
        private string _place_UID = "";
    }
}
