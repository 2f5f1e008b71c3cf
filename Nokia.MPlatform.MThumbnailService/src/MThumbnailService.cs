/*
 * Lets new MThumbnailService() create an MThumbnailServiceClass object, offering the
 * IMThumbnailService members and the OnEvent event on one reference.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("CFB1839C-E7F0-40AA-A260-2EBA182DF34E"), CoClass(typeof(MThumbnailServiceClass))]
    public interface MThumbnailService : IMThumbnailService, IMEventListener_Event
    {
    }
}
