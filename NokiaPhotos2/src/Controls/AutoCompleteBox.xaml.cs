/*
 * A text box with a suggestion drop-down: typed text goes to a pluggable data source, which
 * fetches suggestions asynchronously, and each completed result fills and opens the combo box
 * list. Choosing an item copies it into the inner text box and moves the caret to the end, while
 * Return or the search button raises a bubbling SearchBtnClicked event. The canChangeSuggestion
 * flag is shared state that is cleared around the control's own text, item and selection changes,
 * so those changes neither start a new suggestion request nor overwrite the text. The inner text
 * box is looked up by name in the combo box template, so Text, focus and selection handling depend
 * on that template having been applied.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Input;
namespace Nokia.NokiaPhotos.Controls
{
    public partial class AutoCompleteBox : Border
    {
        /// <summary>
        /// The input handlers call this source without a null check, so it has to be set before any
        /// text is entered.
        /// </summary>
        private IAutoCompleteBoxDataSource _datasource;
        /// <summary>
        /// Identifies the AutoCompleteSelected routed event
        /// </summary>
        public static readonly RoutedEvent AutoCompleteSelectedEvent = EventManager.RegisterRoutedEvent(
            "AutoCompleteSelected", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<String>), typeof(AutoCompleteBox));

         /// <summary>
        /// Occurs when AutoCompleteSelected is raised.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<String> AutoCompleteSelected
        {
            add { AddHandler(AutoCompleteSelectedEvent, value); }
            remove { RemoveHandler(AutoCompleteSelectedEvent, value); }
        }

        /// <summary>
        /// Identifies the SearchBtnClicked routed event
        /// </summary>
        public static readonly RoutedEvent SearchBtnClickedEvent = EventManager.RegisterRoutedEvent(
            "SearchBtnClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteBox));

        /// <summary>
        /// Occurs when SearchBtnClicked is raised.
        /// </summary>
        public event RoutedEventHandler SearchBtnClicked
        {
            add { AddHandler(SearchBtnClickedEvent, value); }
            remove { RemoveHandler(SearchBtnClickedEvent, value); }
        }

        char[] arSeparators = new char[] { ' ', ',' };
        /// <summary>
        /// Cleared only for the length of a change the control makes itself and set back to true
        /// right after, so OnTextBoxTextChanged and OnSelChanged ignore those changes.
        /// </summary>
        private Boolean canChangeSuggestion = true;
        /// <summary>
        /// Candidate list that GetSuggestions filters by prefix.
        /// </summary>
        private List<string> tmplst = new List<string>();
        private List<string> _autocompletelst = new List<string>();

        public AutoCompleteBox()
        {
            InitializeComponent();
        }

        public IAutoCompleteBoxDataSource AutoCompleteDataSource
        {
            get
            {
                return _datasource;
            }
            set
            {
                // Detaching from the previous source first means results it completes later no
                // longer reach HandleResult.
                if (_datasource != value)
                {
                    if (_datasource != null)
                        _datasource.GetSuggestionCompleted -= new AutoCompleteSuggestionsCompletedEventHandler(datasource_GetSuggestionCompleted);
                    
                }
                _datasource = value;
                _datasource.GetSuggestionCompleted += new AutoCompleteSuggestionsCompletedEventHandler(datasource_GetSuggestionCompleted);
            }
        }

        public String Text
        {
            get
            {
                // FindName looks up the template part named "txtBox", and it returns null when the
                // combo box template has not been applied yet.
                TextBox textbox = _autoCombobox.Template.FindName("txtBox", _autoCombobox) as TextBox;
                return textbox.Text;
            }
            set
            {
                TextBox textbox = _autoCombobox.Template.FindName("txtBox", _autoCombobox) as TextBox;
                textbox.Text = value;
            }
        }

        public void SetKeyboardFocus()
        {
            TextBox textbox = _autoCombobox.Template.FindName("txtBox", _autoCombobox) as TextBox;
            textbox.Focus();
        }

        /// <summary>
        /// Keeps tmplst order and uses case-sensitive, culture-sensitive StartsWith, so with
        /// {"cat","car","Cab"} the input "ca" gives {"cat","car"}. Null or empty input gives an
        /// empty list, not every entry.
        /// </summary>
        private List<string> GetSuggestions(String str)
        {
            List<string> lst = new List<string>();
            if (str != null && str.Length > 0)
            {
                foreach (var v in tmplst)
                {
                    if (v.StartsWith(str))
                        lst.Add(v);
                }
            }

            return lst;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Commits the highlighted item by building a SelectionChanged args with it as the
                // single added item, so OnSelChanged copies it into the text exactly as a click
                // would.
                if (_autoCombobox.SelectedIndex >= 0)
                {
                    List<string> emptyLst = new List<string>();
                    List<string> addLst = new List<string>();
                    addLst.Add(_autoCombobox.SelectedItem as string);
                    SelectionChangedEventArgs evt = new SelectionChangedEventArgs(Selector.SelectionChangedEvent,
                                                           emptyLst, addLst);
                    this.OnSelChanged(this, evt);
                }
                this.canChangeSuggestion = false;
                // Null args skip marking the event handled and closing the drop-down, so only
                // SearchBtnClicked is raised.
                this.OnSearchBtnClick(null,null);
                this.canChangeSuggestion = true;

                return;
            }
            if (e.Key == Key.Down)
            {
                 // The flag is cleared so that moving the highlight (from -1 to 0 on the first
                 // press) does not copy the item into the text box.
                 this.canChangeSuggestion = false;
                _autoCombobox.SelectedIndex += 1;
                this.canChangeSuggestion = true;
                return;
            }
            if (e.Key == Key.Up)
            {
                // From index 0 this goes to -1, which leaves nothing highlighted; at -1 the key
                // does nothing.
                if (_autoCombobox.SelectedIndex >= 0)
                {
                    this.canChangeSuggestion = false;
                    _autoCombobox.SelectedIndex -= 1;
                    this.canChangeSuggestion = true;
                }
                return;
            }
        }

        private void txtBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tx = sender as TextBox;
            // Preview input fires before the character is inserted, so the request joins current
            // text and new input: "ca" plus "t" asks for "cat".
            string tmpstr = tx.Text + e.Text;
            _datasource.GetSuggestionListAsync(tmpstr);
        }

        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (canChangeSuggestion == false)
                return;
            string inputstr = (e.OriginalSource as TextBox).Text;
            _datasource.GetSuggestionListAsync(inputstr);
            // Marked handled so the text change does not bubble further up the tree.
            e.Handled = true;
        }

        private void HandleResult(List<string> res)
        {
            // SelectedIndex -1 leaves nothing highlighted, so Return commits nothing until the
            // user presses Down. Null or empty results replace the list and close the drop-down.
            if ((res != null) && (res.Count > 0))
            {
                canChangeSuggestion = false;
                _autoCombobox.ItemsSource = res;
                _autoCombobox.IsDropDownOpen = true;
                _autoCombobox.SelectedIndex = -1;
                canChangeSuggestion = true;
            }
            else
            {
                _autoCombobox.ItemsSource = res;
                _autoCombobox.IsDropDownOpen = false;
            }
        }

        private void OnSelChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is used. The flag is cleared because writing Text raises
            // TextChanged, which would otherwise request suggestions for the accepted text.
            if ((e.AddedItems.Count > 0) && (canChangeSuggestion == true))
            {
                canChangeSuggestion = false;
                this.Text = e.AddedItems[0] as string;
                TextBox textbox = _autoCombobox.Template.FindName("txtBox", _autoCombobox) as TextBox;
                // The caret goes to the end so further typing continues after the accepted
                // suggestion.
                textbox.CaretIndex = textbox.Text.Length;
                canChangeSuggestion = true;
            }
        }

       

        private void OnSearchBtnClick(object sender, RoutedEventArgs e)
        {
            // The args are null when OnKeyDown calls this; a real button click is marked handled
            // and also closes the drop-down.
            if (e != null)
            {
                e.Handled = true;
                _autoCombobox.IsDropDownOpen = false;
            }
            // This control is the event source, so handlers up the tree see the AutoCompleteBox
            // itself and not the inner button.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(AutoCompleteBox.SearchBtnClickedEvent, this);
            this.RaiseEvent(newEventArgs);
        }

        private void OnEditebleTextBoxSelectionChanged(object sender, RoutedEventArgs e)
        {
        }

        private void datasource_GetSuggestionCompleted(object sender, AutoCompleteSuggestionsCompletedEventArgs e)
        {
            // Only cancellation is checked before the result is passed on.
            if (!e.Cancelled)
                HandleResult(e.Result);
        }
    }

 

    /// <summary>
    /// Carries the suggestion list together with the standard async completion data. Result is
    /// returned as given, and a null value is treated by HandleResult like an empty list.
    /// </summary>
    public class AutoCompleteSuggestionsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
        {

            private List<string> _result;

            public AutoCompleteSuggestionsCompletedEventArgs(List<string> result, Exception e, bool canceled, Object state)
                : base(e, canceled, state)
            {
                this._result = result;
            }

            public List<string> Result
            {
                get
                {
                    return _result;
                }
            }

        }
}
