/*
 * Lets new MThumbnailGenerator() create an MThumbnailGeneratorClass object, offering the
 * IMThumbnailGenerator members and the OnEvent event on one reference.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("29F9887F-345A-408A-95AC-06CF9A8A996A"), CoClass(typeof(MThumbnailGeneratorClass))]
    public interface MThumbnailGenerator : IMThumbnailGenerator, IMEventListener_Event
    {
    }
}
