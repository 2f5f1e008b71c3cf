/*
 * Lets code write new MThumbnailImage() to create an MThumbnailImageClass object and use it
 * through IMThumbnail.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("AC4D5076-DBB6-484A-8DE3-7D64CE2EC1B6"), CoClass(typeof(MThumbnailImageClass))]
    public interface MThumbnailImage : IMThumbnail
    {
    }
}
