/*
 * Power source of a device; Unknown is 0 and the default.
 */
namespace Nokia.ElneBex
{
    public enum PoweredStatus
    {
        Unknown,
        Battery,
        ExternalSource
    }
}
