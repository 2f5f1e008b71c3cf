/*
 * Numeric codes for USB personalities, numbered 1 to 5.
 */
namespace Nokia.ElneBex
{
    public enum CONAPersonalityCode
    {
        PCSuite = 1,
        RemovableDisc = 2,
        PictureTransfer = 3,
        MediaTransfer = 4,
        Combined = 5
    }
}
