/*
 * Connection media codes as powers of two, with All at 1.
 */
namespace Nokia.ElneBex
{
    public enum MediaType
    {
        All = 1,
        Irda = 2,
        Serial = 4,
        Bluetooth = 8,
        Usb = 16
    }
}
