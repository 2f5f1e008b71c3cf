/*
 * Device family codes with fixed integer values; Unknown, at 0, is the default.
 */
namespace Nokia.ElneBex
{
    public enum DeviceType
    {
        Unknown = 0,
        Series40 = 16777217,
        Series60_2nd_Edition = 33554448,
        Series60_3rd_Edition = 33554464,
        Series80 = 33554688,
        Nokia7710 = 33558528
    }
}
