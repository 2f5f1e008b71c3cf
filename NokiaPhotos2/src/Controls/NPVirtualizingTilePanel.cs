/*
 * Lays out a ListView's items as a grid of equally sized tiles and creates containers only for
 * items near the visible rows. MeasureOverride refreshes extent and viewport through
 * UpdateScrollInfo and works out the visible item range from the vertical offset. It widens that
 * range and generates any missing containers through the ItemContainerGenerator; after one row of
 * new containers it requeues itself at background priority. For large lists, Clean and
 * CleanUpItems later drop containers far from view. The IScrollInfo members change _offset, move
 * all content at once through the shared TranslateTransform _trans, and invalidate measure so
 * containers for the new range get made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Media;
using System.Diagnostics;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Utilities;
using System.Windows.Interop;

namespace Nokia.NokiaPhotos.Controls
{
    /// <summary>
    /// Children are arranged at fixed grid positions in content coordinates, and scrolling shifts
    /// the whole panel through _trans instead of rearranging children.
    /// </summary>
    public class NPVirtualizingTilePanel : VirtualizingPanel, IScrollInfo
    {
        #region Properties

        /// <summary>
        /// Every tile takes this size, 200 by 200 unless set. A change re-runs measure and arrange
        /// and also snaps the vertical offset down to a row boundary through
        /// OnChildSizePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ChildSizeProperty = DependencyProperty.RegisterAttached("ChildSize", typeof(Size), typeof(NPVirtualizingTilePanel),
        new FrameworkPropertyMetadata(new Size(200, 200), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, OnChildSizePropertyChanged));

        /// <summary>
        /// Sets the size of an individual child/tile
        /// </summary>
        public Size ChildSize
        {
            get { return (Size)GetValue(ChildSizeProperty); }
            set { SetValue(ChildSizeProperty, value); }
        }
        #endregion

        /// <summary>
        /// Set only in the Loaded handler, from this panel's Tag.
        /// </summary>
        ListView _parent;

        public NPVirtualizingTilePanel()
        {
            // This transform does the visual scrolling; the offset setters write the negated
            // offset into it.
            this.RenderTransform = _trans;
            this.Loaded += new RoutedEventHandler(VirtualizingTilePanel_Loaded);
        }

        /// <summary>
        /// Requires Tag to hold the owning ListView. The panel stores itself in that ListView's Tag
        /// so the list can reach it, then raises the same Loaded arguments on the ListView.
        /// </summary>
        private void VirtualizingTilePanel_Loaded(object sender, RoutedEventArgs e)
        {
            _parent = this.Tag as ListView;
            _parent.Tag = this;
            _parent.RaiseEvent(e);
        }

        #region Dependency properties / Attached Behaviors
        private static void OnChildSizePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NPVirtualizingTilePanel panel = obj as NPVirtualizingTilePanel;
            panel.ValidateVerticalOffset();
        }

        /// <summary>
        /// Rounds the offset down to a whole row so the top row is not cut off. For example, offset
        /// 450 with rows 200 high becomes 400 and the transform moves to -400. The ScrollViewer is
        /// not notified here.
        /// </summary>
        private void ValidateVerticalOffset()
        {
            VerticalOffset = VerticalOffset - (VerticalOffset % ChildSize.Height);
            _trans.Y = -VerticalOffset;
        }
        #endregion

        #region Public Methods

        public void SelectAll()
        {
        }
        #endregion

        #region Panel Overrides
        protected override Size MeasureOverride(Size availableSize)
        {
            UpdateScrollInfo(availableSize);

            // GetVisibleRange reads the _extent and _viewport that UpdateScrollInfo has just
            // refreshed.
            int firstVisibleItemIndex = -1;
            int lastVisibleItemIndex = -1;
            GetVisibleRange(out firstVisibleItemIndex, out lastVisibleItemIndex);

            // The controller gets the strictly visible range, before it is widened for
            // pre-realization.
            if (NPUIGlobals.VisibleItemController != null)
                NPUIGlobals.VisibleItemController.SetVisibleItemIndex(firstVisibleItemIndex, lastVisibleItemIndex);
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            int itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

            var childrenPerRow = CalculateChildrenPerRow(availableSize);

            // Extend the range by the visible range plus one row on each side
            int newVisibleRange = lastVisibleItemIndex - firstVisibleItemIndex;
            // Example: visible items 12..23 with 4 per row gives a width of 11, so the range grows
            // by 15 on each side to -3..38. The lines below clamp it to 0 and to itemCount - 1.
            firstVisibleItemIndex = firstVisibleItemIndex - (newVisibleRange + childrenPerRow);
            lastVisibleItemIndex = lastVisibleItemIndex + (newVisibleRange + childrenPerRow);
            if (lastVisibleItemIndex >= itemCount)
                lastVisibleItemIndex = itemCount - 1;

            if (firstVisibleItemIndex < 0)
                firstVisibleItemIndex = 0;

            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = this.ItemContainerGenerator;

            // Get the generator position of the first visible data item
            GeneratorPosition startPos = generator.GeneratorPositionFromIndex(firstVisibleItemIndex);
            // Get index where we'd insert the child for this position. If the item is realized
            // (position.Offset == 0), it's just position.Index, otherwise we have to add one to 
            // insert after the corresponding child
            int childIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;

            // Counts containers created in this pass. Once it reaches childrenPerRow the loop
            // stops and a background pass continues, so a large scroll jump does not create every
            // container in one layout pass.
            int j = 0;
            using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
            {
                for (int i = firstVisibleItemIndex; i <= lastVisibleItemIndex; ++i)
                {
                    bool newlyRealized;

                    // Get or create the child
                    UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;
                    // Already realized children are only re-measured. New ones are inserted at
                    // childIndex, which keeps InternalChildren in item order; ArrangeOverride and
                    // CleanUpItems rely on that order when they map a child position back to an
                    // item index.
                    if (newlyRealized)
                    {
                        // Figure out if we need to insert the child at the end or somewhere in the middle
                        if (childIndex >= children.Count)
                        {
                            base.AddInternalChild(child);
                        }
                        else
                        {
                            base.InsertInternalChild(childIndex, child);
                        }
                        // Must follow insertion so the container gets the item's template and
                        // style before it is measured.
                        generator.PrepareItemContainer(child);

                        j++;
                    }

                    child.Measure(GetChildSize());

                    // After a row of new children, continue realizing in the background
                    if (j == childrenPerRow)
                    {
                        // Calls MeasureOverride directly with the same available size once the
                        // dispatcher reaches background priority. That later pass recomputes the
                        // range from the offset at that time and realizes at most one more row of
                        // new children.
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new MeasureDelegate(MeasureOverride), availableSize);
                        break;
                    }
                    // Advances for every item, new or reused, because the generated range is
                    // contiguous.
                    childIndex++;
                }
            }
            // Lists of 1000 items or fewer keep every container they have realized.
            if (itemCount > _maxSizeWithoutCleanup)
                Clean(firstVisibleItemIndex, lastVisibleItemIndex, children, generator);

            return availableSize;
        }

        /// <summary>
        /// Clean scans only once this exceeds 64: first on the 66th call, then after every further
        /// 64 calls, because the counter is reset to 0 and then incremented.
        /// </summary>
        int _countCleanCalled = 0;
        const int _callsBeforeClean = 64;
        const int _minObjectsToClean = 64;
        const int _maxSizeWithoutCleanup = 1000;
        /// <summary>
        /// Walks realized children from the end and counts those outside the widened range. Only
        /// when more than 64 are found does it hand off to CleanUpItems, which removes all of them.
        /// Fewer than 65 stale containers are simply kept.
        /// </summary>
        void Clean(int firstVisibleItemIndex, int lastVisibleItemIndex, UIElementCollection children, IItemContainerGenerator generator)
        {
            if (_countCleanCalled > _callsBeforeClean)
            {
                using (NPPerformanceTimer pt = new NPPerformanceTimer("NPVirtualizingTilePanel:Clean"))
                {
                    _countCleanCalled = 0;
                    int countItemsForCleanup = 0;
                    for (int childIndex = children.Count - 1; childIndex >= 0; childIndex--)
                    {
                        // Offset 0 addresses the realized container at this child index, so the
                        // generator returns the item index it belongs to.
                        GeneratorPosition pos = new GeneratorPosition(childIndex, 0);
                        int generatorIndex = generator.IndexFromGeneratorPosition(pos);
                        if (generatorIndex < firstVisibleItemIndex || generatorIndex > lastVisibleItemIndex)
                        {
                            countItemsForCleanup++;
                            if (countItemsForCleanup > _minObjectsToClean)
                            {
                                CleanUpItems(firstVisibleItemIndex, lastVisibleItemIndex);
                                break;
                            }
                        }
                    }
                }
            }
            _countCleanCalled++;
        }

        /// <summary>
        /// Removes every container whose item index lies outside the range, from the generator and
        /// from InternalChildren, so the two stay in step. The loop runs backwards so a removal
        /// does not shift the indexes of children not yet visited.
        /// </summary>
        private void CleanUpItems(int minDesiredGenerated, int maxDesiredGenerated)
        {
            UIElementCollection children = this.InternalChildren;
            IItemContainerGenerator generator = this.ItemContainerGenerator;
            long p = 0;
            for (int i = children.Count - 1; i >= 0; i--)
            {
                GeneratorPosition childGeneratorPos = new GeneratorPosition(i, 0);
                int itemIndex = generator.IndexFromGeneratorPosition(childGeneratorPos);
                if (itemIndex < minDesiredGenerated || itemIndex > maxDesiredGenerated)
                {
                    generator.Remove(childGeneratorPos, 1);
                    RemoveInternalChildRange(i, 1);
                    p++;
                }
            }
            Trace.WriteLine(string.Format("NPVirtualizingTilePanel: Cleaned {0} items", p));
        }

        delegate void MeasureItemDelegate(UIElement child);
        void MeasureItem(UIElement child)
        {
            child.Measure(ChildSize);
        }

        /// <summary>
        /// Matches MeasureOverride's signature so it can be queued through BeginInvoke.
        /// </summary>
        delegate Size MeasureDelegate(Size availableSize);
        /// <summary>
        /// Re-runs UpdateScrollInfo with the final size. It then places every realized child by its
        /// item index; the translate transform provides the scroll position.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {

            IItemContainerGenerator generator = this.ItemContainerGenerator;

            UpdateScrollInfo(finalSize);

            for (int i = 0; i < this.Children.Count; i++)
            {
                UIElement child = this.Children[i];

                // Map the child index to the item index so we know where 
                // to arrange the child
                int itemIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));

                // Arrange the child
                ArrangeChild(itemIndex, child, finalSize);
            }

            return finalSize;
        }

        /// <summary>
        /// Drops the realized containers for removed, replaced or moved items, starting at the
        /// event's child position and spanning ItemUICount entries. Add and Reset are left to the
        /// next measure pass, and the base handler is not called.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Example: width 850 with 200-wide tiles gives 4 per row; 10 items then need ceil(2.5) = 3
        /// rows, so the extent is 800 by 600.
        /// </summary>
        private Size CalculateExtent(Size availableSize, int itemCount)
        {
            int childrenPerRow = CalculateChildrenPerRow(availableSize);

            // See how big we are
            return new Size(childrenPerRow * ChildSize.Width,
                ChildSize.Height * Math.Ceiling((double)itemCount / childrenPerRow));
        }

        /// <summary>
        /// Columns come from the extent width, not the viewport. Example: offset 450, viewport
        /// height 500, rows 200 high, 4 per row gives first = floor(2.25) * 4 = 8 and last =
        /// ceil(4.75) * 4 - 1 = 19. With no items, last ends at -1 and first at 0.
        /// </summary>
        public void GetVisibleRange(out int firstVisibleItemIndex, out int lastVisibleItemIndex)
        {
            var childrenPerRow = CalculateChildrenPerRow(_extent);
            firstVisibleItemIndex = (int)Math.Floor(_offset.Y / ChildSize.Height) * childrenPerRow;
            lastVisibleItemIndex = (int)Math.Ceiling((_offset.Y + _viewport.Height) / ChildSize.Height) * childrenPerRow - 1;
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            int itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;
            if (lastVisibleItemIndex >= itemCount)
                lastVisibleItemIndex = itemCount - 1;
            if (firstVisibleItemIndex < 0)
                firstVisibleItemIndex = 0;
        }
        private Size GetChildSize()
        {
            // We are simply sizing each child to be the height and width of our ChildSize property
            // NOTE: If we wanted to support variable size children, we might want to create a ChildWidth 
            // and ChildHeight properties instead and calculate the height each time we were about 
            // to layout
            return ChildSize;
        }

        /// <summary>
        /// Column spacing splits the full width evenly, so spare width goes between tiles while
        /// each tile keeps ChildSize. Example: width 850 with 4 per row gives a step of 212.5, so
        /// item 6 (row 1, column 2) is placed at (425, 200).
        /// </summary>
        private void ArrangeChild(int itemIndex, UIElement child, Size finalSize)
        {
            int childrenPerRow = CalculateChildrenPerRow(finalSize);

            var row = itemIndex / childrenPerRow;
            var colomn = itemIndex % childrenPerRow;

            double xPos = (finalSize.Width / childrenPerRow) * colomn;
            child.Arrange(new Rect(xPos, (row * ChildSize.Height), ChildSize.Width, ChildSize.Height));
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// A finite width always yields at least one column; width 150 with 200-wide tiles still
        /// gives 1. An infinite width puts all currently realized children in one row.
        /// </summary>
        private int CalculateChildrenPerRow(Size availableSize)
        {
            // Figure out how many children fit on each row
            int childrenPerRow;
            if (availableSize.Width == Double.PositiveInfinity)
                childrenPerRow = this.Children.Count;
            else
                childrenPerRow = Math.Max(1, (int)Math.Floor(availableSize.Width / ChildSize.Width));
            return childrenPerRow;
        }

        /// <summary>
        /// The ScrollViewer is told to refresh only when the extent or the viewport actually
        /// changes. The viewport is taken to be the whole available size.
        /// </summary>
        private void UpdateScrollInfo(Size availableSize)
        {

            // See how big we are
            Size extent = CalculateExtent(availableSize, ItemsControl.GetItemsOwner(this).HasItems ? ItemsControl.GetItemsOwner(this).Items.Count : 0);
            if (extent != _extent)
            {
                _extent = extent;
                if (_owner != null)
                    _owner.InvalidateScrollInfo();
            }

            // Update our viewport size
            if (availableSize != _viewport)
            {
                _viewport = availableSize;
                if (_owner != null)
                    _owner.InvalidateScrollInfo();
            }
        }
        #endregion

        #region IScrollInfo Implementation
        /// <summary>
        /// All children share this transform, holding the negated horizontal and vertical offsets.
        /// </summary>
        TranslateTransform _trans = new TranslateTransform();

        Size _extent = new Size(0, 0);
        Size _viewport = new Size(0, 0);
        /// <summary>
        /// Scroll position in pixels. Y is written by SetVerticalOffset, ScrollRow,
        /// ValidateVerticalOffset and the VerticalOffset setter.
        /// </summary>
        Point _offset;
        ScrollViewer _owner;
        bool _canHScroll = false;
        bool _canVScroll = false;

        public ScrollViewer ScrollOwner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public bool CanHorizontallyScroll
        {
            get { return _canHScroll; }
            set { _canHScroll = value; }
        }

        public bool CanVerticallyScroll
        {
            get { return _canVScroll; }
            set { _canVScroll = value; }
        }

        public double HorizontalOffset
        {
            get
            {
                // If we wanted to support animated scrolling via the ScrollViewer's ContentOffsetX and such,
                // we would need to return that value here
                return _offset.X;
            }
        }

        public double VerticalOffset
        {
            get
            {
                // If we wanted to support animated scrolling via the ScrollViewer's ContentOffsetY and such,
                // we would need to return that value here
                return _offset.Y;
            }
            // Only stores the value, with no clamping, transform update or invalidation;
            // ValidateVerticalOffset updates _trans itself after using it.
            set
            {
                _offset.Y = value;
            }

        }

        public double ExtentHeight
        {
            get { return _extent.Height; }
        }

        public double ExtentWidth
        {
            get { return _extent.Width; }
        }

        public double ViewportHeight
        {
            get { return _viewport.Height; }
        }

        public double ViewportWidth
        {
            get { return _viewport.Width; }
        }

        /// <summary>
        /// Line and wheel scrolling go through ScrollRow so the view snaps to row edges; paging
        /// moves by a full viewport height through the clamping SetVerticalOffset.
        /// </summary>
        public void LineUp()
        {
            ScrollRow(true);
        }

        public void LineDown()
        {
            ScrollRow(false);
        }

        public void PageUp()
        {
            SetVerticalOffset(this.VerticalOffset - _viewport.Height);
        }

        public void PageDown()
        {
            SetVerticalOffset(this.VerticalOffset + _viewport.Height);
        }

        public void MouseWheelUp()
        {
            ScrollRow(true);
        }

        public void MouseWheelDown()
        {
            ScrollRow(false);
        }

        /// <summary>
        /// Horizontal line steps are 10 pixels and horizontal page steps are 30.
        /// </summary>
        public void LineLeft()
        {
            SetHorizontalOffset(this.HorizontalOffset - 10);
        }

        public void LineRight()
        {
            SetHorizontalOffset(this.HorizontalOffset + 10);
        }

        /// <summary>
        /// Detaches the given container from the generator and from InternalChildren. Any exception
        /// is swallowed, and nothing happens if the element is not a child.
        /// </summary>
        public void Unload(UIElement uiElement)
        {
            try
            {
                UIElementCollection children = this.InternalChildren;
                IItemContainerGenerator generator = this.ItemContainerGenerator;

                for (int i = 0; i < children.Count; i++)
                {
                    if (children[i] == uiElement)
                    {
                        GeneratorPosition childGeneratorPos = new GeneratorPosition(i, 0);
                        generator.Remove(childGeneratorPos, 1);
                        RemoveInternalChildRange(i, 1);

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finds the item whose NPObjectContainer holds this visual and scrolls its row into view.
        /// The rectangle is returned unchanged either way, and exceptions, such as an item that is
        /// not an NPObjectContainer, are swallowed.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            try
            {
                ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
                for (int i = 0; i < itemsControl.Items.Count; i++)
                {
                    if ((itemsControl.Items[i] as NPObjectContainer).UIElement == visual)
                    {
                        MakeItemVisible(i);
                        return rectangle;
                    }
                }
            }
            catch (Exception)
            {
            }
            return rectangle;
        }

        /// <summary>
        /// Matches on the wrapped object's GUID, ignoring case through ToLower. Returns true once a
        /// matching item is scrolled into view and false when none matches or an exception occurs.
        /// </summary>
        public bool MakeVisible(NPObjectContainer obj)
        {
            try
            {
                ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);

                for (int i = 0; i < itemsControl.Items.Count; i++)
                {
                    if ((itemsControl.Items[i] as NPObjectContainer).Object.GUID.ToLower() == obj.Object.GUID.ToLower())
                    {
                        MakeItemVisible(i);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Scrolls the least distance needed to show the item's whole row. Example: rows 200 high,
        /// 4 per row, viewport showing 400 to 900. Item 2 is in row 0, with its top at 0 above 400,
        /// so the offset becomes 0. Item 17 is in row 4, spanning 800 to 1000, so the offset
        /// becomes 1000 - 500 = 500. Offsets are not clipped to the extent here.
        /// </summary>
        public void MakeItemVisible(int index)
        {
            double viewportTop = _offset.Y;
            double viewportBottom = _offset.Y + _viewport.Height;

            // Columns here come from the viewport width, while GetVisibleRange uses the extent
            // width.
            int childrenPerRow = CalculateChildrenPerRow(new Size(_viewport.Width, _viewport.Height));

            int row = index / childrenPerRow;

            // Find the top and bottom of the child's row, so that the whole item is shown
            double y1, y2;
            y1 = ChildSize.Height * row;
            y2 = y1 + ChildSize.Height;

            if (y1 < viewportTop)
            {
                SetVerticalOffset(y1, false);
                return;
            }

            if (y2 > viewportBottom)
            {
                SetVerticalOffset((y2 - _viewport.Height), false);
            }
        }

        public void MouseWheelLeft()
        {
            // do nothing
        }

        public void MouseWheelRight()
        {
            // do nothing
        }

        public void PageLeft()
        {
            SetHorizontalOffset(this.HorizontalOffset - 30);
        }

        public void PageRight()
        {
            SetHorizontalOffset(this.HorizontalOffset + 30);
        }

        public void SetHorizontalOffset(double offset)
        {
            // Scrolls back to 0 when the offset is negative or everything fits. Otherwise it stops
            // one pixel short of the right edge. Example: extent 800, viewport 600, offset 250
            // gives 250 + 600 >= 800, so the offset becomes 199.
            if (offset < 0 || _viewport.Width >= _extent.Width)
            {
                offset = 0;
            }
            else
            {
                if (offset + _viewport.Width >= _extent.Width)
                {
                    offset = _extent.Width - _viewport.Width - 1;
                }
            }

            _offset.X = offset;

            if (_owner != null)
                _owner.InvalidateScrollInfo();

            _trans.X = -offset;

            // Force us to realign our children
            this.InvalidateMeasure();
        }

        public void SetVerticalOffset(double offset)
        {
            SetVerticalOffset(offset, true);
        }

        /// <summary>
        /// With clipping, an offset is limited the same way as horizontally, e.g. extent 1000,
        /// viewport 500, offset 700 becomes 499. Without clipping, the offset is only rounded to
        /// whole pixels before it is stored, applied to _trans and followed by a new measure.
        /// </summary>
        public void SetVerticalOffset(double offset, bool clipToExtent)
        {
            if (clipToExtent)
            {
                if (offset < 0 || _viewport.Height >= _extent.Height)
                {
                    offset = 0;
                }
                else
                {
                    if (offset + _viewport.Height >= _extent.Height)
                    {
                        offset = _extent.Height - _viewport.Height - 1;
                    }
                }
            }
            offset = Math.Round(offset);
            _offset.Y = offset;
            if (_owner != null)
                _owner.InvalidateScrollInfo();

            _trans.Y = -offset;

            // Force us to realign our children
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Moves by whole rows. Up goes to the start of the current row if the top is mid-row,
        /// otherwise one full row up; with rows 200 high, offset 450 becomes 400 and offset 400
        /// becomes 200. Down moves so the viewport bottom lands on the next row edge; with viewport
        /// 500, offset 400 has its bottom at 900, 100 short of an edge, so it becomes 500, and
        /// offset 500 with bottom 1000 becomes 700.
        /// </summary>
        public void ScrollRow(bool Up)
        {
            double newVerticalOffset = Math.Round(VerticalOffset);
            double extra = VerticalOffset % ChildSize.Height;
            if (!Up)
            {
                newVerticalOffset = newVerticalOffset + this._viewport.Height;
                extra = ChildSize.Height - (newVerticalOffset % ChildSize.Height);
                if (Math.Round(extra) == 0)
                    extra = ChildSize.Height;
            }
            if (extra > 0)
            {
                if (Up)
                    newVerticalOffset = newVerticalOffset - extra;
                else
                    newVerticalOffset = VerticalOffset + extra;
            }
            else
            {
                if (Up)
                    newVerticalOffset = newVerticalOffset - (ChildSize.Height);
                else
                    newVerticalOffset = newVerticalOffset + (ChildSize.Height);

            }
            // The result is held between 0 and extent minus viewport, so a downward row scroll can
            // bring the last row fully to the bottom edge.
            if (newVerticalOffset < 0 || this._viewport.Height >= this._extent.Height)
            {
                newVerticalOffset = 0;
            }
            else if (newVerticalOffset + _viewport.Height >= this._extent.Height)
            {
                newVerticalOffset = _extent.Height - _viewport.Height;
            }

            newVerticalOffset = Math.Round(newVerticalOffset);
            _offset.Y = newVerticalOffset;

            if (_owner != null)
                _owner.InvalidateScrollInfo();

            _trans.Y = -newVerticalOffset;

            // Force us to realign our children
            this.InvalidateMeasure();

        }
        #endregion
    }
}
