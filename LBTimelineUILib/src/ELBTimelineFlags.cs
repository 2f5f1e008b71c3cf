/*
 * Two flags, begin and end of DB included, as bit values 1 and 2.
 */
namespace LBTimelineUILib
{
    public enum ELBTimelineFlags
    {
        ELBTimelineFlags_BeginOfDBIncluded = 1,
        ELBTimelineFlags_EndOfDBIncluded = 2
    }
}
