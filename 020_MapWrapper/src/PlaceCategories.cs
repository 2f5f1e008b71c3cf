namespace MapWrapper {
    /// <summary>
    /// Has no fields or members apart from an empty constructor.
    /// </summary>
    public class PlaceCategories {
        public PlaceCategories() {
        }
    }
}
