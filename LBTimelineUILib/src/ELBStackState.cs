/*
 * Enum for stack state, with open as 1 and close as 2.
 */
namespace LBTimelineUILib
{
    public enum ELBStackState
    {
        ELBStackState_Close = 2,
        ELBStackState_Open = 1
    }
}
