/*
 * Week view is 0 and day view is 1; COUNT is 2.
 */
namespace LBTimelineUILib
{
    public enum ELBTimelineViewType
    {
        ELBTimelineViewType_COUNT = 2,
        ELBTimelineViewType_DayView = 1,
        ELBTimelineViewType_WeekView = 0
    }
}
