/*
 * Declares the view modes and the contracts that main views and their sub-views meet: shared play
 * control, selection by item strings or by an item enumeration, checks on which kind of source is
 * selected, switching to a sub-view, and adding, removing or reloading items. A main view also
 * exposes its datastore and source items, and reacts to source selection changes through a routed
 * property-change handler.
 */
namespace Nokia.NokiaPhotos
{
    using System.Collections.Generic;

    using Nokia.MPlatform.MDataStore;
    using Nokia.MPlatform.MItems;
    using Nokia.NokiaPhotos.Controllers;
    using Nokia.NokiaPhotos.Data;
    using System.Windows;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Data  view types in Nokia Phtoos
    /// </summary>
    public enum ENPViewType
    {
        OrganizeView,
        TimelineView,
        MapView,
        DetailedView,
        FullscreenView,
        /// <summary>
        /// None is the last member, so its value is 5 and a default value of this type is
        /// OrganizeView.
        /// </summary>
        None
    }

    #region Interface Definitions

    /// <summary>
    /// Common logic for "Sub-Views"
    /// </summary>
    public interface INPPlay
    {
        void Play();
        void Stop();
        bool IsPlaying { get; }
    }

    /// <summary>
    ///  Common logic for "Sub-Views"
    /// </summary>
    public interface INPSubView : INPPlay
    {
        List<string> GetSelectedItems();
        void OnDeleteCommand();
        bool IsEditingNewItem();
    }

    /// <summary>
    /// Logic, which is common for all the Main Views
    /// </summary>
    public interface INPView : INPPlay
    {
        /// <summary>
        /// Only the main view's version takes the justOne flag; the sub-view's GetSelectedItems
        /// takes no argument.
        /// </summary>
        List<string> GetSelectedItems(bool justOne);

        void SelectAll();
        void ClearSelection();
        void SetSelectedItems(List<string> itemsToSelect);
        void SetSelectedItems(IMEnum itemsToSelect);
        void SelectAfterRemoval();

        void SaveLastDateFromSelection();

        bool IsAlbumSelected();
        bool IsFolderSelected();
        bool IsWebFeedSelected();
        bool IsMDSSourceSelected();

        void OpenSubView(ENPViewType subView);
        INPSubView GetActiveSubView();

        void HideMainView();
        void ShowMainView();

        void OnDeleteCommand();

        void AddNewItem(string ItemType);

        int ItemsInView();

        IMDataStore GetDS();

        void SourceSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e);
        void ShowSelectedItem();
        void ClearItems();
        void GetDataLayerItems();
        void SetFocus();
        int ItemCount { get; }

        ObservableCollection<NPSourceItem> SourceItems { get; }

        void SelectLatestAlbum();

        void AddItems(IMEnum items);
        void RemoveItems(IMEnum items);

        void TagsChanged();

        ENPViewType ViewType { get; }
    }

    #endregion
}
