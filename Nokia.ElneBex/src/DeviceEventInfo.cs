/*
 * Device event kinds whose values are distinct powers of two.
 */
namespace Nokia.ElneBex
{
    public enum DeviceEventInfo
    {
        ConnectionAdded = 1,
        ConnectionRemoved = 2,
        DeviceRenamed = 4
    }
}
