/*
 * Reorders a ListView by mouse drag. Pressing the left button records the item index and position
 * under the mouse. A move beyond the system drag distance with the button still held starts a drag
 * carrying that item under the key typeof(T). DragOver accepts only data stored under that key. On
 * drop, the item's current index is found and the item is moved to the index under the mouse, or
 * to the end.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WPF.ObneTia.Controls.Utilities;

namespace WPF.ObneTia.ServiceProviders.UI
{
    /// <summary>
    /// Lets the user reorder the items of a ListView by dragging them with the mouse. The
    /// ListView's ItemsSource must be an ObservableCollection of T; it is read at drop time, so a
    /// new collection bound later is reordered as well.
    /// </summary>
    public class ListViewDragDropManager<T> where T : class
    {
        readonly ListView _listView;
        Point _downPosition;
        /// <summary>
        /// -1 means no drag is pending: the press was not on an item, or a drag already started.
        /// </summary>
        int _downIndex = -1;

        public ListViewDragDropManager(ListView listView)
        {
            _listView = listView;
            _listView.AllowDrop = true;
            _listView.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            _listView.PreviewMouseMove += OnPreviewMouseMove;
            _listView.DragOver += OnDragOver;
            _listView.Drop += OnDrop;
        }

        /// <summary>
        /// Null when ItemsSource is not an ObservableCollection of T. In that case no drag starts
        /// and a drop changes nothing.
        /// </summary>
        ObservableCollection<T> Items
        {
            get { return _listView.ItemsSource as ObservableCollection<T>; }
        }

        /// <summary>Index of the item under the mouse, or -1.</summary>
        int IndexUnderMouse()
        {
            // Containers that are not generated return null and are skipped. Each remaining item
            // is tested with the mouse in its own coordinates, against a rectangle from its origin
            // sized to its visual bounds.
            for (int i = 0; i < _listView.Items.Count; ++i)
            {
                ListViewItem item = _listView.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (item == null)
                    continue;
                Point p = MouseUtilities.GetMousePosition(item);
                if (new Rect(VisualTreeHelper.GetDescendantBounds(item).Size).Contains(p))
                    return i;
            }
            return -1;
        }

        void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // -1 when the press lands outside every item, which makes the mouse-move handler
            // ignore later moves.
            _downIndex = IndexUnderMouse();
            _downPosition = MouseUtilities.GetMousePosition(_listView);
        }

        void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_downIndex < 0 || e.LeftButton != MouseButtonState.Pressed || Items == null)
                return;
            Vector moved = MouseUtilities.GetMousePosition(_listView) - _downPosition;
            // The drag starts once the movement reaches the threshold on either axis. Below it on
            // both axes, the press stays a possible click.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            T dragged = Items[_downIndex];
            // Cleared before DoDragDrop, which blocks until the drop, so later moves cannot start
            // a second drag for the same press.
            _downIndex = -1;
            // Stored under typeof(T), the same key that OnDragOver and OnDrop look up.
            DragDrop.DoDragDrop(_listView, new DataObject(typeof(T), dragged), DragDropEffects.Move);
        }

        void OnDragOver(object sender, DragEventArgs e)
        {
            // Handled stops further processing of the event, so the shown effect depends only on
            // whether a T is being dragged.
            e.Effects = e.Data.GetDataPresent(typeof(T)) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        void OnDrop(object sender, DragEventArgs e)
        {
            T dragged = e.Data.GetData(typeof(T)) as T;
            ObservableCollection<T> items = Items;
            if (dragged == null || items == null)
                return;
            // -1 when the dragged item is not in the current collection. The move below is then
            // skipped.
            int oldIndex = items.IndexOf(dragged);
            int newIndex = IndexUnderMouse();
            // A drop outside every item moves the item to the end. With 5 items, newIndex becomes
            // 4.
            if (newIndex < 0)
                newIndex = items.Count - 1;
            if (oldIndex >= 0 && oldIndex != newIndex)
            {
                items.Move(oldIndex, newIndex);
                // Selects the moved item at its new place.
                _listView.SelectedItem = dragged;
            }
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }
    }
}
