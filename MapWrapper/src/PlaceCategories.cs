/*
 * Declares named integer constants for place categories, numbered 0 through 45 with one name per
 * number. The class holds no state, so the constants are read through the class name.
 */
namespace MapWrapper {
    /// <summary>
    /// The place categories Map.display_pois shows or hides, numbered as the engine's category bits.
    /// </summary>
    public class PlaceCategories {
        /// <summary>
        /// As const ints rather than enum members, these values are compiled into the code that
        /// uses them, so renumbering one means rebuilding every user.
        /// </summary>
        public const int TouristAttrcation = 0;
        public const int AmusementPark = 1;
        public const int Airport = 2;
        public const int Beach = 3;
        public const int BarsCafes = 4;
        public const int BarDisco = 5;
        public const int Company = 6;
        public const int Camping = 7;
        public const int CarDealer = 8;
        public const int RentACarFacility = 9;
        public const int Carrepair = 10;
        public const int CashDispenser = 11;
        public const int Casino = 12;
        public const int Cinema = 13;
        public const int Education = 14;
        public const int University = 15;
        public const int ExhibitionCentre = 16;
        public const int FerryTerminal = 17;
        public const int GolfCourse = 18;
        public const int GovernmentOffice = 19;
        public const int Hospital = 20;
        public const int Hotel = 21;
        public const int Library = 22;
        public const int ShoppingCentre = 23;
        public const int Museum = 24;
        public const int Parking = 25;
        public const int ParkingArea = 26;
        public const int ParkingGarage = 27;
        public const int PetrolStation = 28;
        public const int Police = 29;
        public const int PostOffice = 30;
        public const int UndergroundStation = 31;
        public const int MetroAccess = 32;
        public const int RailwayStation = 33;
        public const int ParkRecreation = 34;
        public const int PlaceOfWorship = 35;
        public const int RestArea = 36;
        public const int Restaurant = 37;
        public const int Shop = 38;
        public const int SportOutdoor = 39;
        public const int Stadium = 40;
        public const int Theatre = 41;
        public const int CulturalCentre = 42;
        public const int Opera = 43;
        public const int TouristInformationCentre = 44;
        public const int Zoo = 45;
        /// <summary>
        /// The constructor does nothing, and instances carry no data.
        /// </summary>
        public PlaceCategories() {
        }
    }
}
