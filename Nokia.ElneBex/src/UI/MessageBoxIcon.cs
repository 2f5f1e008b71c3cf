/*
 * Icon choice for message boxes, numbered 0 to 2.
 */
namespace Nokia.ElneBex.UI
{
    public enum MessageBoxIcon
    {
        IconCancel    = 0,
        IconExclamation = 1,
        IconAlert = 2
    }
}
