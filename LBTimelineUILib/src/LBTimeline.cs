/*
 * Joins the timeline's methods and events in one interface; `new LBTimeline()` creates
 * LBTimelineClass.
 */
namespace LBTimelineUILib
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("14B16C2D-8E89-44DB-93E5-816598EDAFB3"), CoClass(typeof(LBTimelineClass))]
    public interface LBTimeline : ILBTimeline, ILBEventListener_Event
    {
    }
}
