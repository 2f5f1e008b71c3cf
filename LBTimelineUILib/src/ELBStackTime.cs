/*
 * Stack time values equal their numbers, with No as 0; Max shares 480 with ELBStackTime_480.
 */
namespace LBTimelineUILib
{
    public enum ELBStackTime
    {
        ELBStackTime_10 = 10,
        ELBStackTime_120 = 120,
        ELBStackTime_30 = 30,
        ELBStackTime_480 = 480,
        ELBStackTime_Max = 480,
        ELBStackTime_No = 0
    }
}
