/*
 * Shows a horizontal strip of NPObject items bound through imageBox.DataContext, with the most
 * recently selected item shown large in img_border, together with a latitude/longitude that the
 * map page uses when the context menu opens. Selection changes reassign bigImage and rebind the
 * large view, and the prev/next handlers step the selection and raise change notifications for
 * CanShowPrev and CanShowNext. Scrolling loads thumbnails only for the visible index range and
 * clears the range loaded before, which is remembered in lastOffset and lastWidth. The description
 * swaps between a read-only title and an edit box, raising DescriptionChanged when an edit is
 * committed. The constructor subscribes to a static thumbnail event, and Dispose unsubscribes from
 * it.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Menus;



namespace Nokia.NokiaPhotos.Controls
{
    // Interaction logic for MapImageViewer.xaml
    public partial class MapImageViewer : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Starts as an NPObject around a new MItemClass, so it is non-null before the first
        /// selection; later assignments use "as NPObject" and can store null.
        /// </summary>
        private NPObject bigImage = new NPObject(new Nokia.MPlatform.MItems.MItemClass() );            // the big image shown
        /// <summary>
        /// Set on mouse-down over the description preview and cleared on every mouse-up, so editing
        /// starts only when a press on the preview is followed by a release on it.
        /// </summary>
        private bool wasDown = false;
        private bool _unlocked = false;
        /// <summary>
        /// Becomes true only once DecreaseRepeat is found; until then every selection change
        /// repeats the visual-tree search.
        /// </summary>
        private bool scrollerInitialised = false;
        public static readonly RoutedEvent DescriptionChangedEvent;
        public static readonly RoutedEvent ItemDoubleClickedEvent;
        /// <summary>
        /// Index range loaded by the previous PopulateListBoxThumbnails call, which the next call
        /// clears; both start at -1 and are set only by that method.
        /// </summary>
        private int lastOffset = -1;
        private int lastWidth = -1;
        /// <summary>
        /// Map position passed to the page as the context-menu point each time a menu opens on this
        /// viewer.
        /// </summary>
        private double _lat;
        private double _lon;

        #region Constructor
        public MapImageViewer()
        {
            InitializeComponent();

            // add event handler for description editing
            titleBoxEdit.PreviewKeyDown += new KeyEventHandler(Description_KeyDown);
            // Losing keyboard focus commits the edit in the same way that Return does.
            titleBoxEdit.PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(titleBoxEdit_PreviewLostKeyboardFocus);

            // add event handler for thumbnail updated in classic behaviour
            NPThumbnailController.ThumbnailUpdatedEvent += new NPThumbnailController.ThumbnailUpdatedDelegate(NPThumbnailController_ThumbnailUpdatedEvent);

            // add the item menu with specific commands
            NPMapViewContextMenu contextMenuClass = new NPMapViewContextMenu();
            // The border and the list box share one ContextMenu instance, so the name and the
            // opening/closing handlers apply to the same menu from either element.
            img_border.ContextMenu = contextMenuClass.ContextMenu;
            img_border.ContextMenu.Name = "MapViewContextMenu";
            img_border.ContextMenuOpening += new ContextMenuEventHandler(image_ContextMenuOpening);
            img_border.ContextMenuClosing += new ContextMenuEventHandler(image_ContextMenuClosing);
            imageBox.ContextMenu = contextMenuClass.ContextMenu;
            imageBox.ContextMenu.Name = "MapViewContextMenu";
            imageBox.ContextMenuOpening += new ContextMenuEventHandler(image_ContextMenuOpening);
            imageBox.ContextMenuClosing += new ContextMenuEventHandler(image_ContextMenuClosing);
        }

        ~MapImageViewer()
        {
        }

        public NPObject BigImage
        {
            get
            {
                return bigImage;
            }
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            NokiaPhotos.Utilities.WinHelp.ShowNokiaPhotosHelp(NokiaPhotos.Utilities.NPHelpTopicIDs.ID_HELP_STACK_VIEWER);
        }

        private void image_ContextMenuClosing(Object sender, ContextMenuEventArgs e)
        {
            // Clears the page flag that image_ContextMenuOpening sets, marking that this viewer's
            // menu is closed.
            NPUIGlobals.PageMap.MapImageViewerMenu = false;
        }

        // light up menu if this is an image item
        private void image_ContextMenuOpening(Object sender, ContextMenuEventArgs e)
        {
            // this indicates the current location for the map mouse position (for adding new image from "Add image here" context menu command)
            NPUIGlobals.PageMap.SetContextMenuPoint(new global::MapWrapper.GeoCoordinates(Lat, Lon));

            NPMenuController menuContoller = new NPMenuController();
            // ConfigurePopupMenu runs before the scan, so collapsing OpenInItemViewMenu is the
            // last change made here to that entry; only the first item with that name is hidden.
            if ((sender as FrameworkElement) != null)
            {
                menuContoller.ConfigurePopupMenu((sender as FrameworkElement).ContextMenu, null, "");

                MenuBase mb = (sender as FrameworkElement).ContextMenu;
                // don't show OpenInItemViewMenu as this is behaviour specific
                for (int i=0; i < mb.Items.Count; i++)
                {
                    if (mb.Items[i] is MenuItem && (mb.Items[i] as MenuItem).Name == "OpenInItemViewMenu")
                    {
                        ((MenuItem)mb.Items[i]).Visibility = Visibility.Collapsed;
                        break;
                    }
                }
            }
            NPUIGlobals.PageMap.MapImageViewerMenu = true;
        }

        // thumbnail updated from generator thread
        void NPThumbnailController_ThumbnailUpdatedEvent(string GUID, BitmapSource bitmap)
        {
            // Sets the bitmap only on the first item whose GUID matches; if the strip is not bound
            // to an ObservableCollection<NPObject>, the update is dropped.
            ObservableCollection<NPObject> source = imageBox.DataContext as ObservableCollection<NPObject>;
            if (source == null) return;
            foreach (NPObject first in source)
            {
                if (first.GUID == GUID)
                {
                    first.Thumbnail = bitmap;
                    break;
                }
            }
        }
        #endregion

        #region Description
        /// <summary>
        /// Registers both bubbling routed events once for the type; the CLR event wrappers below
        /// add and remove handlers through AddHandler and RemoveHandler.
        /// </summary>
        static MapImageViewer()
        {
            ItemDoubleClickedEvent = EventManager.RegisterRoutedEvent("ItemDoubleClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MapImageViewer));
            DescriptionChangedEvent = EventManager.RegisterRoutedEvent("DescriptionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MapImageViewer));
        }

        public event RoutedEventHandler DescriptionChanged
        {
            add { AddHandler(DescriptionChangedEvent, value); }
            remove { RemoveHandler(DescriptionChangedEvent, value); }
        }

        public event RoutedEventHandler ItemDoubleClicked
        {
            add { AddHandler(ItemDoubleClickedEvent, value); }
            remove { RemoveHandler(ItemDoubleClickedEvent, value); }
        }

        void titleBoxEdit_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            EditingDone(true);
        }
        #endregion

        #region ListBox methods
        private void imageBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!scrollerInitialised)
            {
                // Makes the strip's repeat buttons non-focusable so that clicking them does not
                // take keyboard focus; finding DecreaseRepeat alone marks the search as done.
                DependencyObject targetElement = ApplicationUtilities.FindNextChildElement(typeof(RepeatButton), imageBox, "DecreaseRepeat");
                if (targetElement != null)
                {
                    (targetElement as FrameworkElement).Focusable = false;
                    scrollerInitialised = true;
                }

                targetElement = ApplicationUtilities.FindNextChildElement(typeof(RepeatButton), imageBox, "IncreaseRepeat");
                if (targetElement != null)
                {
                    (targetElement as FrameworkElement).Focusable = false;
                }
            }

            // Picks the big image: the last newly added item if anything was added, else the last
            // removed item when the selection is now empty, else SelectedItem. For example,
            // deselecting the only selected item leaves the large view on that item.
            if (e.AddedItems.Count > 0)
            {
                bigImage = e.AddedItems[e.AddedItems.Count - 1] as NPObject;
            }
            else if (imageBox.SelectedItems.Count == 0 && e.RemovedItems.Count > 0)
            {
                bigImage = e.RemovedItems[e.RemovedItems.Count - 1] as NPObject;
            }
            else
            {
                bigImage = imageBox.SelectedItem as NPObject;
            }

            img_border.DataContext = bigImage;
        }

        private void item_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks that start on an Image element raise ItemDoubleClicked; clicks on
            // any other part of the item are ignored.
            if (!(e.OriginalSource is System.Windows.Controls.Image))
            {
                return;
            }

            RoutedEventArgs showItem = new RoutedEventArgs(ItemDoubleClickedEvent, this);
            this.RaiseEvent(showItem);
        }

        private void image_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Unlike item_DoubleClick, this raises the event for any source element.
            RoutedEventArgs showItem = new RoutedEventArgs(ItemDoubleClickedEvent, this);
            this.RaiseEvent(showItem);
        }

        public bool CanShowPrev
        {
            get
            {
                return imageBox != null && imageBox.SelectedIndex > 0;
            }
        }

        public bool CanShowNext
        {
            get
            {
                // With no selection, SelectedIndex is -1, so this is true whenever the list holds
                // at least one item (-1 < Count - 1 when Count >= 1).
                return imageBox != null && imageBox.SelectedIndex < imageBox.Items.Count - 1;
            }
        }

        public void prev_image(object sender, RoutedEventArgs e)
        {
            // With no selection, the index jumps to the first item instead of stepping; at either
            // end it stays put, but the item is still scrolled into view and focused.
            if (imageBox.SelectedIndex != -1)
            {
                if (imageBox.SelectedIndex > 0)
                {
                    imageBox.SelectedIndex--;
                }
            }
            else
            {
                imageBox.SelectedIndex = 0;
            }
            imageBox.ScrollIntoView(imageBox.Items[imageBox.SelectedIndex]);
            imageBox.Focus();
            // CanShowPrev and CanShowNext are computed properties, so bindings learn about the new
            // index only through these notifications.
            OnPropertyChanged("CanShowPrev");
            OnPropertyChanged("CanShowNext");
        }

        public void next_image(object sender, RoutedEventArgs e)
        {
            // Mirrors prev_image: with no selection it selects index 0, and at the last item the
            // index stays unchanged.
            if (imageBox.SelectedIndex != -1)
            {
                if (imageBox.SelectedIndex < imageBox.Items.Count - 1)
                {
                    imageBox.SelectedIndex++;
                }
            }
            else
            {
                imageBox.SelectedIndex = 0;
            }
            imageBox.ScrollIntoView(imageBox.Items[imageBox.SelectedIndex]);
            imageBox.Focus();
            OnPropertyChanged("CanShowPrev");
            OnPropertyChanged("CanShowNext");
        }

        public void SelectImage(int index)
        {
            // Negative indexes are ignored; an index past the end clamps to the last item, so
            // index 7 with 5 items selects index 4. With an empty list nothing is selected and
            // only focus changes.
            if (index < 0) return;
            if (imageBox.Items.Count > 0)
            {
                if (imageBox.Items.Count > index)
                {
                    imageBox.SelectedIndex = index;
                }
                else
                {
                    imageBox.SelectedIndex = imageBox.Items.Count - 1;
                }
            }
            if (imageBox.SelectedIndex >= 0)
            {
                imageBox.ScrollIntoView(imageBox.Items[imageBox.SelectedIndex]);
            }
            this.Focus();
        }
        #endregion

        #region Description methods
        private void Preview_Desc_MouseUp(object sender, MouseEventArgs e)
        {
            if (wasDown)
            {
                EditDescription(null, null);
            }
            wasDown = false;
        }

        private void Preview_Desc_MouseDown(object sender, MouseEventArgs e)
        {
            wasDown = true;
        }

        /// <summary>
        /// Shows the edit box in place of the title, selects all its text, moves the caret to the
        /// end and focuses it; EditingDone reverses the swap.
        /// </summary>
        private void EditDescription(object sender, RoutedEventArgs e)
        {
            // need to swap the borders
            titleBoxEdit.Visibility = System.Windows.Visibility.Visible;
            titleBox.Visibility = System.Windows.Visibility.Collapsed;

            titleBoxEdit.SelectAll();
            titleBoxEdit.CaretIndex = titleBoxEdit.Text.Length;
            titleBoxEdit.Focus();
        }

        public void EditingDone(bool update)
        {
            // Acts only while the edit box is visible, so a repeated call, such as the focus loss
            // after Return, changes nothing and does not raise DescriptionChanged a second time.
            if (titleBoxEdit.Visibility == Visibility.Visible)
            {
                titleBoxEdit.Visibility = System.Windows.Visibility.Collapsed;
                titleBox.Visibility = System.Windows.Visibility.Visible;
                imageBox.Focus();

                if (update)
                {
                    RoutedEventArgs showItem = new RoutedEventArgs(DescriptionChangedEvent, this);
                    this.RaiseEvent(showItem);
                }
            }
        }

        public void Description_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                EditingDone(true);
            }

            // Escape reverts the edit box's most recent change with Undo and closes editing
            // without raising DescriptionChanged.
            if (e.Key == Key.Escape)
            {
                if (titleBoxEdit.Visibility == Visibility.Visible)
                {
                    titleBoxEdit.Undo();
                    e.Handled = true;
                    EditingDone(false);
                }
            }
        }
        #endregion

        #region Thumbnail scroll handling
        public void imageBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            OnPropertyChanged("CanShowPrev");
            OnPropertyChanged("CanShowNext");

            // Thumbnail loading works only on an ObservableCollection<NPObject> DataContext;
            // PopulateListBoxThumbnails itself does not check the type.
            if (imageBox.DataContext == null) return;
            if (!(imageBox.DataContext is ObservableCollection<NPObject>)) return;

            // The scroll offset and viewport width are truncated to int and used directly as item
            // indexes.
            PopulateListBoxThumbnails((int)e.HorizontalOffset, (int)e.ViewportWidth);
        }

        public void RefreshVisibleThumbnails()
        {
            if (imageBox.DataContext == null) return;
            if (!(imageBox.DataContext is ObservableCollection<NPObject>)) return;

            // Reloads the range stored by the last population, for example after thumbnails have
            // been regenerated.
            PopulateListBoxThumbnails(lastOffset, lastWidth);
        }

        public void PopulateListBoxThumbnails(int offset, int width)
        {
            ObservableCollection<NPObject> itemsSource = imageBox.DataContext as ObservableCollection<NPObject>;

            // remove unused thumbnails
            for (int i = lastOffset; i < lastOffset + lastWidth + 1 && i < itemsSource.Count; i++)
            {
                if (bigImage == null || itemsSource[i].GUID != bigImage.GUID)
                {
                    itemsSource[i].Thumbnail = null;
                }
            }

            // Loads from offset through offset + width inclusive, capped at the collection count;
            // offset 3 and width 4 load indexes 3 to 7. Items in both ranges are cleared first and
            // then reloaded.
            for (int i=offset; i < offset+width+1 && i < itemsSource.Count; i++)
            {
                itemsSource[i].Thumbnail = NPThumbnailController.GetThumbnailBitmap(itemsSource[i].GUID);
            }

            lastOffset = offset;
            lastWidth = width;
        }

        #endregion

        public bool Unlocked
        {
            get
            {
                return _unlocked;
            }
            set
            {
                _unlocked = value;
            }
        }

        public double Lat
        {
            get
            {
                return _lat;
            }
            set
            {
                _lat = value;
            }
        }
        public double Lon
        {
            get
            {
                return _lon;
            }
            set
            {
                _lon = value;
            }
        }

        public int Count
        {
            get
            {
                return 0;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised manually by the navigation and scroll handlers, because CanShowPrev and
        /// CanShowNext have no setters that could raise it.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// A new delegate for the same method and target compares equal to the one added in the
        /// constructor, so -= removes it; without this, the static event keeps a reference to the
        /// viewer.
        /// </summary>
        public void Dispose()
        {
            // remove event handler for thumbnail updated in classic behaviour
            NPThumbnailController.ThumbnailUpdatedEvent -= new NPThumbnailController.ThumbnailUpdatedDelegate(NPThumbnailController_ThumbnailUpdatedEvent);
        }

        #endregion
    }
}
