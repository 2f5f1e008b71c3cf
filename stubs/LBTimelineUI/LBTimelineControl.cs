// Stand-in for the native timeline ActiveX control (LBTimeline, CLSID EAC21C06-...): a plain WinForms
// control that keeps the timeline's objects, selection, flipped items and view settings, and reports
// mouse actions on its background as ILBTimelineEvent events. It draws no thumbnails.
namespace LBTimelineUI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using LBTimelineUILib;
    using Nokia.MPlatform.MItems;

    public class LBTimelineEvent : ILBTimelineEvent
    {
        public LBTimelineEvent(int type, object data) { Type = type; Data = data; }
        public int Type { get; private set; }
        public object Data { get; private set; }
    }

    public class LBTimelineControl : Control, LBTimeline
    {
        private readonly List<string> _objects = new List<string>();
        private readonly List<string> _selected = new List<string>();
        private readonly List<string> _flipped = new List<string>();
        private DateTime _currentDate = DateTime.Today;

        public event ILBEventListener_OnEventEventHandler OnEvent;

        public object Objects { get { return _objects.ToArray(); } }
        public object FlippedObjects { get { return _flipped.ToArray(); } }
        public object SelectedObjects
        {
            get { return _selected.ToArray(); }
            set
            {
                // Only GUIDs on the timeline are taken.
                _selected.Clear();
                foreach (string guid in (IEnumerable)value ?? new string[0])
                    if (_objects.Contains(guid) && !_selected.Contains(guid))
                        _selected.Add(guid);
            }
        }
        public bool ShowEmptyItems { get; set; }
        public bool RenderingEnabled { get; set; }
        public double ScrollSpeed { get; set; }
        public int ContentPosition { get; set; }
        public double ThumbnailWidth { get; set; }
        public int StackTime { get; set; }
        public object PlaybackObject { get; set; }
        public bool SearchPhonebookEntries { get; set; }
        public bool DebugMode { get; set; }
        public DateTime CurrentDate { get { return _currentDate; } set { _currentDate = value; } }
        public string StatusString { get { return string.Format("{0} / {1}", _selected.Count, _objects.Count); } }

        public void Init(object piConnInfo, object piResourceHandler, object piThumbManager) { }
        public void Render() { Invalidate(); }
        public void ClearThumbnailCache() { }

        public void SetTimelineObjects(object objects, int nFlags, int nViewOrder)
        {
            _objects.Clear();
            _selected.Clear();
            _flipped.Clear();
            AddGuids(objects, _objects);
        }

        public void UpdateTimelineObjects(object updated, object added, object deleted, int nFlags)
        {
            AddGuids(added, _objects);
            List<string> gone = new List<string>();
            AddGuids(deleted, gone);
            foreach (string guid in gone)
            {
                _objects.Remove(guid);
                _selected.Remove(guid);
                _flipped.Remove(guid);
            }
        }

        // Flips the selected items over (or back); the enum carries their tags.
        public void FlipItem(object piEnum)
        {
            foreach (string guid in _selected)
                if (!_flipped.Remove(guid))
                    _flipped.Add(guid);
        }

        public void UpdateFlippedObjects(object piEnum) { }

        public void GotoDate(DateTime newVal) { _currentDate = newVal; }
        public bool IsDateOnTimeline(DateTime dt) { return _objects.Count > 0; }
        public DateTime GetStartDate() { return _currentDate; }
        public DateTime GetEndDate() { return _currentDate; }
        // No stacks are formed here.
        public int GetStackStatus() { return 0; }
        public void OpenSelectedStacks() { }
        public void CloseSelectedStacks() { }
        public void SelectStack() { }
        public void TopObject() { }
        public void SelectStackContainingItem(string item)
        {
            _selected.Clear();
            if (_objects.Contains(item))
                _selected.Add(item);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right)
                Raise(ELBTimelineEvent.ELBTimelineEvent_BackgroundMenuRequested, null);
            else if (_selected.Count > 0)
            {
                _selected.Clear();
                Raise(ELBTimelineEvent.ELBTimelineEvent_ItemSelectionCleared, null);
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Raise(ELBTimelineEvent.ELBTimelineEvent_DoubleClickOnBackground, null);
        }

        private void Raise(ELBTimelineEvent type, object data)
        {
            if (OnEvent != null)
                OnEvent(new LBTimelineEvent((int)type, data));
        }

        private static void AddGuids(object items, List<string> into)
        {
            IEnumerable list = items as IEnumerable;
            if (list == null)
                return;
            foreach (object o in list)
            {
                string guid = o is IMItem ? ((IMItem)o).GUID : o as string;
                if (guid != null && !into.Contains(guid))
                    into.Add(guid);
            }
        }
    }
}
