using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Utilities.Detailview;

namespace Nokia.NokiaPhotos.Controls
{
    /// <summary>
    /// The pin of one stack of geo-tagged items on the map page (GeoObjectsManager makes the
    /// stacks): the thumbnail of the stack's head in a frame standing on its geo position, with
    /// the stack size when more than one item lies there. Its balloon (MapImageBalloon) holds the
    /// stack viewer with all the items of the stack. The pin is a drag source of its items and a
    /// drop target that moves dropped items to its position; an unlocked pin can itself be
    /// dragged to a new position.
    /// </summary>
    public class MapItem : UserControl, IDisposable
    {
        private const double FRAME_SIZE = 60;
        private const double POINTER_HEIGHT = 10;
        private const double BALLOON_WIDTH = 260;
        private const double BALLOON_HEIGHT = 270;
        private const string GEO_NAMESPACE = "http://www.w3.org/2003/01/geo/wgs84_pos#";

        public double lat;
        public double lon;

        private readonly string _guid;
        private int _count;
        private bool _isSelected;
        private bool _unlocked;
        private bool _arrowsEnabled = true;
        private bool _newLocation;
        private ObservableCollection<NPObject> _npObjects;
        private int _x;
        private int _y;

        private readonly Border _selectionFrame = new Border();
        private readonly Border _frame = new Border();
        private readonly Image _thumb = new Image();
        private readonly Border _countBadge = new Border();
        private readonly TextBlock _countText = new TextBlock();
        private readonly Path _arrows = new Path();
        private readonly ToggleButton _lock = new ToggleButton();
        private readonly NPMapItemDragSource _dragSource = new NPMapItemDragSource();
        private readonly NPListDragSource _stackDragSource = new NPListDragSource();

        public readonly Balloon MapImageBalloon = new Balloon();
        public readonly MapImageViewer StackViewer = new MapImageViewer();

        /// <summary>
        /// The popup of the pin; IsPopupOpen tells whether it shows.
        /// </summary>
        public class Balloon : Popup
        {
            public bool IsPopupOpen
            {
                get { return IsOpen; }
            }
        }

        public MapItem(string GUID, int count, double lon, double lat, BitmapSource thumb)
        {
            _guid = GUID;
            this.lon = lon;
            this.lat = lat;

            // The pin stands on its position: the canvas places the control's origin there, and
            // the tip of the pointer below the frame is at that origin.
            Width = FRAME_SIZE + 4;
            Height = FRAME_SIZE + 4 + POINTER_HEIGHT;
            Margin = new Thickness(-Width / 2, -Height, 0, 0);

            Grid root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(FRAME_SIZE + 4) });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(POINTER_HEIGHT) });

            _thumb.Source = thumb;
            _thumb.Stretch = Stretch.UniformToFill;
            _frame.Child = _thumb;
            _frame.Background = Brushes.Black;
            _frame.BorderBrush = Brushes.White;
            _frame.BorderThickness = new Thickness(3);
            _selectionFrame.BorderThickness = new Thickness(2);
            _selectionFrame.BorderBrush = Brushes.Transparent;
            _selectionFrame.Child = _frame;
            root.Children.Add(_selectionFrame);

            Path pointer = new Path();
            pointer.Data = Geometry.Parse(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "M{0},0 L{1},0 L{2},{3} Z", Width / 2 - 6, Width / 2 + 6, Width / 2, POINTER_HEIGHT));
            pointer.Fill = Brushes.White;
            Grid.SetRow(pointer, 1);
            root.Children.Add(pointer);

            // Arrows on the four sides of the frame show that an unlocked pin can be moved.
            _arrows.Data = Geometry.Parse(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "M{0},0 L{1},6 L{2},6 Z M{0},{3} L{1},{4} L{2},{4} Z M0,{0} L6,{1} L6,{2} Z M{3},{0} L{4},{1} L{4},{2} Z",
                Width / 2, Width / 2 - 5, Width / 2 + 5, FRAME_SIZE + 4, FRAME_SIZE - 2));
            _arrows.Fill = Brushes.Yellow;
            _arrows.IsHitTestVisible = false;
            _arrows.Visibility = Visibility.Collapsed;
            root.Children.Add(_arrows);

            _countText.Foreground = Brushes.White;
            _countText.FontWeight = FontWeights.Bold;
            _countText.Margin = new Thickness(4, 0, 4, 0);
            _countBadge.Child = _countText;
            _countBadge.Background = Brushes.DarkRed;
            _countBadge.CornerRadius = new CornerRadius(6);
            _countBadge.HorizontalAlignment = HorizontalAlignment.Right;
            _countBadge.VerticalAlignment = VerticalAlignment.Top;
            _countBadge.IsHitTestVisible = false;
            root.Children.Add(_countBadge);

            _lock.Width = 14;
            _lock.Height = 14;
            _lock.Content = "L";
            _lock.FontSize = 8;
            _lock.Padding = new Thickness(0);
            _lock.IsChecked = true;
            _lock.HorizontalAlignment = HorizontalAlignment.Left;
            _lock.VerticalAlignment = VerticalAlignment.Top;
            _lock.Checked += delegate { Unlocked = false; };
            _lock.Unchecked += delegate { Unlocked = true; };
            root.Children.Add(_lock);

            Content = root;
            Count = count;

            // The balloon above the pin holds the stack viewer; its DataContext is the pin (the
            // canvas drop target reads it) and its strip shows the stack's items.
            StackViewer.Name = "StackViewer";
            StackViewer.Width = BALLOON_WIDTH;
            StackViewer.Height = BALLOON_HEIGHT;
            StackViewer.DataContext = this;
            StackViewer.ItemDoubleClicked += StackViewer_ItemDoubleClicked;
            Border balloonFrame = new Border();
            balloonFrame.Background = Brushes.White;
            balloonFrame.BorderBrush = Brushes.Gray;
            balloonFrame.BorderThickness = new Thickness(1);
            balloonFrame.Padding = new Thickness(4);
            balloonFrame.Child = StackViewer;
            MapImageBalloon.Child = balloonFrame;
            MapImageBalloon.PlacementTarget = this;
            MapImageBalloon.Placement = PlacementMode.Top;
            MapImageBalloon.HorizontalOffset = (Width - BALLOON_WIDTH) / 2;
            MapImageBalloon.StaysOpen = true;

            // Dragging the pin carries its items; items dropped on it move to its position.
            _dragSource.DragStarted += delegate(IDataObject data) { ClosePopup(); };
            _dragSource.DragEnded += delegate(DragDropEffects eff) { ArrowsEnabled = true; };
            NPDnDManager.SetDragSource(_frame, _dragSource);
            NPDnDManager.SetDropTarget(_frame, new NPCanvasDropTarget());
            _stackDragSource.IsDraggable = true;
            _stackDragSource.DragStarted += delegate(IDataObject data) { };
            _stackDragSource.DragEnded += delegate(DragDropEffects eff) { };
            NPDnDManager.SetDragSource(StackViewer.imageBox, _stackDragSource);
            NPDnDManager.SetDropTarget(StackViewer.img_border, new NPCanvasDropTarget());

            MouseLeftButtonUp += MapItem_MouseLeftButtonUp;
        }

        public string GUID
        {
            get { return _guid; }
        }

        public double Latitude
        {
            get { return lat; }
        }

        public double Longitude
        {
            get { return lon; }
        }

        /// <summary>
        /// The number of items in the stack; shown on the pin when above one.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set
            {
                _count = value;
                _countText.Text = value.ToString(NPUIGlobals.UserCultureInfo);
                _countBadge.Visibility = value > 1 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The GUIDs of the stack, head first.
        /// </summary>
        public List<string> Guids
        {
            get { return NPUIGlobals.PageMap.GetStackGUIDS(_guid); }
        }

        /// <summary>
        /// The GUIDs in the order the stack viewer shows them; the stack's order while it has not
        /// been loaded or has gone stale.
        /// </summary>
        public List<string> GetOrderedGUIDS()
        {
            if (_npObjects == null || !IsValid)
            {
                return Guids;
            }
            List<string> guids = new List<string>();
            foreach (NPObject npo in _npObjects)
            {
                guids.Add(npo.GUID);
            }
            return guids;
        }

        /// <summary>
        /// The items of the stack viewer, loaded from the store when first asked for.
        /// </summary>
        public ObservableCollection<NPObject> NPObjects
        {
            get
            {
                if (_npObjects == null)
                {
                    LoadStack();
                }
                return _npObjects;
            }
        }

        /// <summary>
        /// The store items of the GUIDs as NPObjects, in the order of the GUIDs; GUIDs the store
        /// does not hold are left out.
        /// </summary>
        public static ObservableCollection<NPObject> GetNPObjects(List<string> guids)
        {
            ObservableCollection<NPObject> result = new ObservableCollection<NPObject>();
            IMEnum items = MDataStoreUtils.PopulateItems(guids, "Item", MDataStoreUtils.DataStore);
            if (items == null)
            {
                return result;
            }
            Dictionary<string, IMItem> byGuid = new Dictionary<string, IMItem>();
            foreach (IMItem item in items)
            {
                byGuid[item.GUID] = item;
            }
            foreach (string guid in guids)
            {
                IMItem item;
                if (byGuid.TryGetValue(guid, out item))
                {
                    result.Add(new NPObject(item));
                }
            }
            return result;
        }

        /// <summary>
        /// False when the stack may have changed since its items were loaded; the next opening
        /// loads them again.
        /// </summary>
        public bool IsValid { get; set; }

        public bool IsOpen
        {
            get { return MapImageBalloon.IsOpen; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                _selectionFrame.BorderBrush = value ? SystemColors.HighlightBrush : Brushes.Transparent;
            }
        }

        /// <summary>
        /// An unlocked pin can be dragged to move its items (see NPCanvasDropTarget); a locked
        /// one only hands out copies. The stack viewer follows the pin.
        /// </summary>
        public bool Unlocked
        {
            get { return _unlocked; }
            set
            {
                _unlocked = value;
                StackViewer.Unlocked = value;
                _lock.IsChecked = !value;
                UpdateArrows();
            }
        }

        /// <summary>
        /// The move arrows of an unlocked pin; hidden while the pin itself is being dragged.
        /// </summary>
        public bool ArrowsEnabled
        {
            get { return _arrowsEnabled; }
            set
            {
                _arrowsEnabled = value;
                UpdateArrows();
            }
        }

        /// <summary>
        /// Set on the pin that items were just moved to: it is drawn above its neighbours.
        /// </summary>
        public bool NewLocation
        {
            get { return _newLocation; }
            set
            {
                _newLocation = value;
                Panel.SetZIndex(this, value ? 1 : 0);
            }
        }

        /// <summary>
        /// The colour of the frame (drop targets light it while items are dragged over).
        /// </summary>
        public Brush BorderColor
        {
            get { return _frame.BorderBrush; }
            set { _frame.BorderBrush = value; }
        }

        /// <summary>
        /// The size of the pin: width in X, height in Y.
        /// </summary>
        public Point GetBounds()
        {
            return new Point(ActualWidth, ActualHeight);
        }

        /// <summary>
        /// The pixel position of the pin on the map; an open balloon is moved along.
        /// </summary>
        public void SetItemPos(int x, int y)
        {
            bool moved = x != _x || y != _y;
            _x = x;
            _y = y;
            if (moved && IsOpen)
            {
                // A popup only re-places itself when one of its offsets changes.
                double offset = MapImageBalloon.HorizontalOffset;
                MapImageBalloon.HorizontalOffset = offset + 1;
                MapImageBalloon.HorizontalOffset = offset;
            }
        }

        internal INPDetailviewObjectProvider ObjectProvider
        {
            get
            {
                int index = StackViewer.imageBox.SelectedIndex;
                return new NPMapGUIDSelectionObjectProvider(GetOrderedGUIDS(), index >= 0 ? index : 0, NPUIGlobals.PageMap);
            }
        }

        public void TogglePopup()
        {
            if (IsOpen)
            {
                ClosePopup();
                return;
            }
            NPUIGlobals.PageMap.CloseMapItemPopups(this);
            if (!IsValid || _npObjects == null)
            {
                LoadStack();
            }
            MapImageBalloon.IsOpen = true;
            StackViewer.SelectImage(0);
        }

        public void ClosePopup()
        {
            if (IsOpen)
            {
                StackViewer.EditingDone(false);
                MapImageBalloon.IsOpen = false;
            }
        }

        /// <summary>
        /// A store item of the stack changed: its thumbnail is shown afresh, and the pin follows
        /// its head to a new position.
        /// </summary>
        public void UpdateItem(MItem item)
        {
            if (item.GUID == _guid)
            {
                _thumb.Source = NPThumbnailController.GetThumbnailBitmap(_guid);
                object newLat = item.Properties["lat", GEO_NAMESPACE];
                object newLon = item.Properties["long", GEO_NAMESPACE];
                if (newLat != null && newLon != null)
                {
                    lat = (double)newLat;
                    lon = (double)newLon;
                }
            }
            if (_npObjects != null)
            {
                foreach (NPObject npo in _npObjects)
                {
                    if (npo.GUID == item.GUID)
                    {
                        npo.Thumbnail = NPThumbnailController.GetThumbnailBitmap(npo.GUID);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// An item joined the stack: it shows first in the stack viewer.
        /// </summary>
        public void AddItem(MItem item)
        {
            NPObject npo = new NPObject(item);
            npo.Thumbnail = NPThumbnailController.GetThumbnailBitmap(npo.GUID);
            NPObjects.Insert(0, npo);
        }

        public void Dispose()
        {
            ClosePopup();
            MouseLeftButtonUp -= MapItem_MouseLeftButtonUp;
            StackViewer.ItemDoubleClicked -= StackViewer_ItemDoubleClicked;
            NPDnDManager.SetDragSource(_frame, null);
            NPDnDManager.ClearDropTarget(_frame);
            NPDnDManager.SetDragSource(StackViewer.imageBox, null);
            NPDnDManager.ClearDropTarget(StackViewer.img_border);
            StackViewer.Dispose();
        }

        private void LoadStack()
        {
            _npObjects = GetNPObjects(NPUIGlobals.PageMap.GetStackGUIDS(_guid));
            StackViewer.imageBox.DataContext = _npObjects;
            IsValid = true;
        }

        private void UpdateArrows()
        {
            _arrows.Visibility = _unlocked && _arrowsEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A plain click opens or closes the balloon; a Ctrl click only selects (the map page
        /// handles that).
        /// </summary>
        private void MapItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is ToggleButton || ApplicationUtilities.FindParentElement(typeof(ToggleButton), e.OriginalSource as DependencyObject) != null)
            {
                return;
            }
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                NPUIGlobals.PageMap.OpenStackViewer(this);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Double-clicking an item of the stack viewer opens the detail view over this stack.
        /// </summary>
        private void StackViewer_ItemDoubleClicked(object sender, RoutedEventArgs e)
        {
            NPUIGlobals.PageMap.ActiveMapItem = this;
            NPUIGlobals.PageMap.OpenSubView(ENPViewType.DetailedView);
        }
    }
}
