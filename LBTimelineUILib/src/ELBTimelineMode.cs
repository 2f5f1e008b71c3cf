/*
 * Three modes numbered 0 to 2, with COUNT equal to 3.
 */
namespace LBTimelineUILib
{
    public enum ELBTimelineMode
    {
        ELBTimelineMode_COUNT = 3,
        ELBTimelineMode_Mode1 = 0,
        ELBTimelineMode_Mode2 = 1,
        ELBTimelineMode_Mode3 = 2
    }
}
