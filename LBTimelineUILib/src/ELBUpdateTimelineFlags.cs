/*
 * One update flag, AddUpdatedIfNotFound, with the value 1.
 */
namespace LBTimelineUILib
{
    public enum ELBUpdateTimelineFlags
    {
        ELBUpdateTimelineFlags_AddUpdatedIfNotFound = 1
    }
}
