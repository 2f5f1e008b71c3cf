/*
 * Enum giving begin the value 1 and end the value 2.
 */
namespace LBTimelineUILib
{
    public enum ELBOutOfContent
    {
        ELBOutOfContent_Begin = 1,
        ELBOutOfContent_End = 2
    }
}
