/*
 * Declares contracts for keyword search and for keeping keywords in step with added, updated and
 * deleted items; both inherit the settable ExcludeTypes list. GetSuggestionListAsync and
 * CancelAsync each take a userState object, and the completion event's args carry a string list,
 * while Search returns its list directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.NPSearchLib
{
    public interface INPKeywordSearch : INPTypeFilterable
    {
        void GetSuggestionListAsync(string searchTxt, int maxResultCount, object userState);

        void CancelAsync(object userState);

        event GetSuggestionListCompletedEventHandler GetSuggestionListCompleted;

        List<string> Search(string keywords);
    }

    public interface INPKeywordManager : INotifyPropertyChanged, INPTypeFilterable
    {
        void ItemAdded(IMItem item);
        void ItemUpdated(IMItem item);
        void ItemDeleted(IMItem item);
        void UpdateItems(DateTime itemsNewerThan);
    }
    public delegate void GetSuggestionListCompletedEventHandler(object sender, GetSuggestionListCompletedEventArgs e);

    public interface INPTypeFilterable
    {
        List<int> ExcludeTypes { get; set; }
    }
}
