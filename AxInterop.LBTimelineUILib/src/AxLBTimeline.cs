// Stand-in for the AxImp-generated ActiveX host of the timeline control. There is no COM here, so
// instead of an AxHost it is a WinForms control that hosts the control stand-in
// (stubs/LBTimelineUI, LBTimelineControl) and forwards the members the program calls to it.
namespace AxLBTimelineUILib
{
    using System;
    using System.Windows.Forms;
    using LBTimelineUI;

    /// <summary>
    /// Handler type for AxLBTimeline.OnEvent. It receives the sender and an argument object that
    /// wraps the inner control's event object.
    /// </summary>
    public delegate void ILBEventListener_OnEventEventHandler(object sender, ILBEventListener_OnEventEvent e);

    /// <summary>
    /// Argument for OnEvent. The constructor stores the event object in the public piEvent field as
    /// given, typed only as object.
    /// </summary>
    public class ILBEventListener_OnEventEvent
    {
        public object piEvent;

        public ILBEventListener_OnEventEvent(object piEvent)
        {
            this.piEvent = piEvent;
        }
    }

    /// <summary>
    /// WinForms control that creates the inner timeline control, lets it fill the whole client area
    /// and passes every listed property and method straight through to it. Return values and
    /// exceptions come back unchanged.
    /// </summary>
    public class AxLBTimeline : Control
    {
        /// <summary>
        /// Inner control, created once in the constructor and owned as a child control. Every
        /// member below reads or calls it, so it must never be null.
        /// </summary>
        private readonly LBTimelineControl ocx;
        /// <summary>
        /// Built with a reference to this host. Its OnEvent method is subscribed to the inner
        /// control's OnEvent, so events reach this host only through it.
        /// </summary>
        private readonly AxLBTimelineEventMulticaster eventMulticaster;

        public event ILBEventListener_OnEventEventHandler OnEvent;

        public AxLBTimeline()
        {
            ocx = new LBTimelineControl();
            // Docking is set before the control is added, so from the start it resizes with the
            // host.
            ocx.Dock = DockStyle.Fill;
            Controls.Add(ocx);
            eventMulticaster = new AxLBTimelineEventMulticaster(this);
            // Subscribing needs the multicaster to exist first, which is why this line follows its
            // construction.
            ocx.OnEvent += eventMulticaster.OnEvent;
        }

        /// <summary>
        /// Raises OnEvent with the sender and argument unchanged. With no subscribers it does
        /// nothing.
        /// </summary>
        internal void RaiseOnOnEvent(object sender, ILBEventListener_OnEventEvent e)
        {
            if (OnEvent != null)
                OnEvent(sender, e);
        }

        /// <summary>
        /// Objects, FlippedObjects and StatusString are read-only. The other properties read and
        /// write the inner control's value directly, with no caching here.
        /// </summary>
        public object Objects { get { return ocx.Objects; } }
        public object FlippedObjects { get { return ocx.FlippedObjects; } }
        public object SelectedObjects { get { return ocx.SelectedObjects; } set { ocx.SelectedObjects = value; } }
        public bool ShowEmptyItems { get { return ocx.ShowEmptyItems; } set { ocx.ShowEmptyItems = value; } }
        public bool RenderingEnabled { get { return ocx.RenderingEnabled; } set { ocx.RenderingEnabled = value; } }
        public double ScrollSpeed { get { return ocx.ScrollSpeed; } set { ocx.ScrollSpeed = value; } }
        public int ContentPosition { get { return ocx.ContentPosition; } set { ocx.ContentPosition = value; } }
        public double ThumbnailWidth { get { return ocx.ThumbnailWidth; } set { ocx.ThumbnailWidth = value; } }
        public int StackTime { get { return ocx.StackTime; } set { ocx.StackTime = value; } }
        public object PlaybackObject { get { return ocx.PlaybackObject; } set { ocx.PlaybackObject = value; } }
        public bool SearchPhonebookEntries { get { return ocx.SearchPhonebookEntries; } set { ocx.SearchPhonebookEntries = value; } }
        public bool DebugMode { get { return ocx.DebugMode; } set { ocx.DebugMode = value; } }
        public DateTime CurrentDate { get { return ocx.CurrentDate; } set { ocx.CurrentDate = value; } }
        public string StatusString { get { return ocx.StatusString; } }

        /// <summary>
        /// Init hands its three objects to the inner control as given. The methods below are
        /// virtual and likewise only delegate.
        /// </summary>
        public virtual void Init(object piConnInfo, object piResourceHandler, object piThumbManager) { ocx.Init(piConnInfo, piResourceHandler, piThumbManager); }
        public virtual void Render() { ocx.Render(); }
        public virtual void SetTimelineObjects(object objects, int nFlags, int nViewOrder) { ocx.SetTimelineObjects(objects, nFlags, nViewOrder); }
        public virtual void UpdateTimelineObjects(object updated, object added, object deleted, int nFlags) { ocx.UpdateTimelineObjects(updated, added, deleted, nFlags); }
        public virtual void GotoDate(DateTime newVal) { ocx.GotoDate(newVal); }
        public virtual void ClearThumbnailCache() { ocx.ClearThumbnailCache(); }
        public virtual void TopObject() { ocx.TopObject(); }
        public virtual void SelectStack() { ocx.SelectStack(); }
        public virtual void FlipItem(object piEnum) { ocx.FlipItem(piEnum); }
        public virtual bool IsDateOnTimeline(DateTime dt) { return ocx.IsDateOnTimeline(dt); }
        public virtual DateTime GetStartDate() { return ocx.GetStartDate(); }
        public virtual DateTime GetEndDate() { return ocx.GetEndDate(); }
        public virtual int GetStackStatus() { return ocx.GetStackStatus(); }
        public virtual void OpenSelectedStacks() { ocx.OpenSelectedStacks(); }
        public virtual void CloseSelectedStacks() { ocx.CloseSelectedStacks(); }
        public virtual void UpdateFlippedObjects(object piEnum) { ocx.UpdateFlippedObjects(piEnum); }
        public virtual void SelectStackContainingItem(string item) { ocx.SelectStackContainingItem(item); }
    }
}
