using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// The tag panel, shown in MainWindow.TagFrame or in the floating tag window. It lists the tags
    /// of NPUIGlobals.TagController; the tags selected in it form the tag filter of the content
    /// controller; a new tag is created (and attached to the current selection) from the name box;
    /// items dropped on a tag are attached to it; rename and remove go through the MainWindow
    /// commands.
    /// </summary>
    public partial class TagManager : UserControl, INotifyPropertyChanged
    {
        private readonly NPTagFilter _filter = new NPTagFilter();
        private bool _isFloating;
        private bool _refilling;

        public event PropertyChangedEventHandler PropertyChanged;

        public TagManager()
        {
            InitializeComponent();
            NPTagController controller = NPUIGlobals.TagController;
            TagList.ItemsSource = controller.Tags;
            // The controller replaces its Tags collection whenever tags change.
            DependencyPropertyDescriptor.FromProperty(NPTagController.TagsProperty, typeof(NPTagController))
                .AddValueChanged(controller, OnTagsChanged);
        }

        public bool IsFloating
        {
            get { return _isFloating; }
            set
            {
                if (_isFloating == value)
                    return;
                _isFloating = value;
                FloatButton.IsChecked = value;
                OnPropertyChanged("IsFloating");
            }
        }

        public bool EnableTags
        {
            get { return TagList.IsEnabled; }
            set { TagList.IsEnabled = value; }
        }

        public List<NPTagData> GetSelectedTags()
        {
            List<NPTagData> tags = new List<NPTagData>();
            foreach (NPTagData tag in TagList.SelectedItems)
                tags.Add(tag);
            return tags;
        }

        /// <summary>
        /// Unselects all tags, which takes the tag filter away.
        /// </summary>
        public void ClearSelection()
        {
            TagList.UnselectAll();
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Shows the new tag list and selects again the tags that are in the filter.
        /// </summary>
        private void OnTagsChanged(object sender, EventArgs e)
        {
            _refilling = true;
            try
            {
                List<NPTagData> inFilter = new List<NPTagData>(_filter.TagsInFilter);
                TagList.ItemsSource = NPUIGlobals.TagController.Tags;
                _filter.TagsInFilter.Clear();
                foreach (NPTagData tag in NPUIGlobals.TagController.Tags)
                {
                    if (inFilter.Exists(t => t.Title == tag.Title && t.TagType == tag.TagType))
                    {
                        TagList.SelectedItems.Add(tag);
                        _filter.AddToQuery(tag, false);
                    }
                }
                if (inFilter.Count != _filter.TagsInFilter.Count)
                    UpdateFilter();
            }
            finally
            {
                _refilling = false;
            }
        }

        private void TagList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_refilling)
                return;
            foreach (NPTagData tag in e.RemovedItems)
                _filter.RemoveFromQuery(tag, false);
            foreach (NPTagData tag in e.AddedItems)
                _filter.AddToQuery(tag, false);
            UpdateFilter();
        }

        /// <summary>
        /// The filter stands in the content controller's filters while it holds a tag. Sources on
        /// the data layer are filtered there instead (as the network-area command does), and
        /// unselecting the last tag shows their items again.
        /// </summary>
        private void UpdateFilter()
        {
            if (NPUIGlobals.ContentController == null || NPUIGlobals.ContentController.DatastoreFilter == null)
                return;
            NPSourceItem source = NPUIGlobals.Sources != null ? NPUIGlobals.Sources.SelectedItem : null;
            if (source != null && source.UsesDataLayer)
            {
                List<List<string>> tagGuids = new List<List<string>>();
                List<string> titles = new List<string>();
                foreach (NPTagData tag in _filter.TagsInFilter)
                {
                    tagGuids.Add(tag.ItemGroups.UniqueIds);
                    titles.Add(tag.Title);
                }
                if (tagGuids.Count > 0)
                    NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.Tag, tagGuids, string.Join(", ", titles.ToArray()));
                else if (NPDataLayerController.CurrentFilterType == NPDataLayerController.EFilterType.Tag)
                    NPUIGlobals.MainWindow.ShowAll();
                return;
            }
            NPDatastoreFilterHost host = NPUIGlobals.ContentController.DatastoreFilter;
            if (_filter.IsFiltered())
            {
                if (!host.AddFilter(_filter))
                    _filter.NotifyChange();
            }
            else
            {
                host.RemoveFilter(_filter);
            }
        }

        private void TagItem_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = (FrameworkElement)sender;
            NPTagData tag = fe.Tag as NPTagData;
            if (tag != null)
                tag.UIElement = fe;
            if (NPDnDManager.GetDropTarget(fe) == null)
                NPDnDManager.SetDropTarget(fe, new NPTagDropTarget());
        }

        private void NewTagName_TextChanged(object sender, TextChangedEventArgs e)
        {
            CreateButton.IsEnabled = NewTagName.Text.Trim().Length > 0;
        }

        private void NewTagName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && CreateButton.IsEnabled)
                CreateButton_Click(sender, e);
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NPUIGlobals.TagController.CreateNewEmptyTag(NewTagName.Text.Trim(), ENPTagType.ContentTag, NPUIGlobals.GetCurrentSelection());
                NewTagName.Clear();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        private void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.RenameTagCommand.Execute(null, NPUIGlobals.MainWindow);
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.RemoveTagCommand.Execute(null, NPUIGlobals.MainWindow);
        }

        private void FloatButton_Click(object sender, RoutedEventArgs e)
        {
            IsFloating = FloatButton.IsChecked == true;
        }
    }
}
