namespace Nokia.NokiaPhotos.Controllers.DataStoreFilters
{
    using System.ComponentModel;
    using Nokia.MPlatform.MItems;

    /// <summary>
    /// Members have implicit values from 0 in declaration order, so inserting a member shifts the
    /// values of every member after it.
    /// </summary>
    public enum ENPViewTypeFilter
    {
        None,
        System,
        Organize,
        Timeline,
        DetailView,
        Fullscreen,
        Slideshow,
        StackViewer
    }

    /// <summary>
    /// An interface for filters to implement.
    /// Filters affect to the deep data queries by adding additional views to
    /// the verious datastore views. Filters are defined using datastore recognized view queries,
    /// see MDatastore documentation for the supported filterings.
    /// Filters may also do additional filterings, and return updated IMEnum.
    /// </summary>
    public interface INPDatastoreFilter : INotifyPropertyChanged
    {
        string GetItemType(ENPViewTypeFilter view);
        string GetQuery(ENPViewTypeFilter view);
        string GetDescription(ENPViewTypeFilter view);
        bool IsSystemFilter { get; }

        /// <summary>
        /// The returned IMEnum may differ from the one passed in, so callers must use the return
        /// value.
        /// </summary>
        IMEnum FilterItems(IMEnum items, ENPViewTypeFilter view);
    }

    /// <summary>
    /// An interface used by the filtering machinery to combine filters.
    /// Do not use outside of filtering.
    /// </summary>
    internal interface INPDatastoreFilterHost
    {
        bool AddFilter(INPDatastoreFilter filter);
        bool RemoveFilter(INPDatastoreFilter filter);
        bool ReplaceFilter(INPDatastoreFilter oldFilter, INPDatastoreFilter newFilter);
        bool ClearFilters(bool clearAll);

        /// <summary>
        /// Gets the selections string for the specified view
        /// </summary>
        /// <param name="view">the datastore view to get the query string for</param>
        /// <returns>the query string</returns>
        string GetSelections(ENPViewTypeFilter view);

        string GetQuery(ENPViewTypeFilter view);
    }
}
