namespace Nokia.NokiaPhotos.Controls
{
    /// <summary>
    /// Handler for completed suggestion queries
    /// </summary>
    /// <param name="sender">The sender of the event</param>
    /// <param name="e">event arguments</param>
    public delegate void AutoCompleteSuggestionsCompletedEventHandler(object sender, AutoCompleteSuggestionsCompletedEventArgs e);

    /// <summary>
    /// Handler for changes in the date selection
    /// </summary>
    /// <param name="sender">The sender of the event</param>
    /// <param name="e">event arguments</param>
    public delegate void DateSelectionChangedEventHandler(object sender, DateSelectionChangedEventArgs e);

    /// <summary>
    /// Source of suggestions for an auto complete box
    /// </summary>
    public interface IAutoCompleteBoxDataSource
    {
        /// <summary>
        /// Starts fetching the suggestions for the given text
        /// </summary>
        /// <param name="searchTxt">The text typed so far</param>
        void GetSuggestionListAsync(string searchTxt);

        /// <summary>
        /// Occurs when the suggestions have been fetched
        /// </summary>
        event AutoCompleteSuggestionsCompletedEventHandler GetSuggestionCompleted;
    }
}
