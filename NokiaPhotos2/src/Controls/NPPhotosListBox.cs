using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos.Controls
{
    /// <summary>
    /// The strip of the map page under the map: the thumbnails of the items without a geo
    /// position (its DataContext), side by side in one scrolling row. The list (PhotosList, also
    /// reached as ListBox) is a drag source of its selected items (NPListDragSource) and a drop
    /// target (NPListBoxDropTarget). The scroll position can be kept while the page is away.
    /// </summary>
    public class NPPhotosListBox : UserControl
    {
        private const double THUMB_SIZE = 96;

        public readonly ListBox PhotosList = new ListBox();
        private readonly NPListDragSource _dragSource = new NPListDragSource();
        private double _savedHorizontalOffset;

        public NPPhotosListBox()
        {
            // NPListDragSource finds the list by this name.
            PhotosList.Name = "PhotosList";
            PhotosList.SelectionMode = SelectionMode.Extended;
            PhotosList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding());
            ScrollViewer.SetHorizontalScrollBarVisibility(PhotosList, ScrollBarVisibility.Auto);
            ScrollViewer.SetVerticalScrollBarVisibility(PhotosList, ScrollBarVisibility.Disabled);
            ScrollViewer.SetCanContentScroll(PhotosList, true);

            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(VirtualizingStackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            PhotosList.ItemsPanel = new ItemsPanelTemplate(panel);

            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding("Thumbnail"));
            image.SetValue(Image.StretchProperty, Stretch.Uniform);
            image.SetValue(FrameworkElement.WidthProperty, THUMB_SIZE);
            image.SetValue(FrameworkElement.HeightProperty, THUMB_SIZE);
            image.SetValue(FrameworkElement.ToolTipProperty, new Binding("Title"));
            PhotosList.ItemTemplate = new DataTemplate { VisualTree = image };

            Content = PhotosList;

            NPDnDManager.SetDragSource(PhotosList, _dragSource);
            NPDnDManager.SetDropTarget(PhotosList, new NPListBoxDropTarget());
        }

        public ListBox ListBox
        {
            get { return PhotosList; }
        }

        public INPDragSource DragSource
        {
            get { return _dragSource; }
        }

        public event SelectionChangedEventHandler SelectionChanged
        {
            add { PhotosList.SelectionChanged += value; }
            remove { PhotosList.SelectionChanged -= value; }
        }

        /// <summary>
        /// Scrolls the item at index into view.
        /// </summary>
        public void BringIntoView(int index)
        {
            if (index >= 0 && index < PhotosList.Items.Count)
            {
                PhotosList.ScrollIntoView(PhotosList.Items[index]);
            }
        }

        public void SaveHorizontalOffset()
        {
            ScrollViewer viewer = GetScrollViewer();
            if (viewer != null)
            {
                _savedHorizontalOffset = viewer.HorizontalOffset;
            }
        }

        public void RestoreHorizontalOffset()
        {
            ScrollViewer viewer = GetScrollViewer();
            if (viewer != null)
            {
                viewer.ScrollToHorizontalOffset(_savedHorizontalOffset);
            }
        }

        /// <summary>
        /// Forgets the kept position (another source was chosen) and goes to the start.
        /// </summary>
        public void ResetHorizontalOffset()
        {
            _savedHorizontalOffset = 0;
            RestoreHorizontalOffset();
        }

        private ScrollViewer GetScrollViewer()
        {
            return ApplicationUtilities.FindNextChildElement(typeof(ScrollViewer), PhotosList) as ScrollViewer;
        }
    }
}
