/*
 * Lets code write new MThumbnailFactory() to create an MThumbnailFactoryClass object and use it
 * through IMThumbnailFactory.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("009A41B3-6B59-4645-ABE4-9F7E6E9F8569"), CoClass(typeof(MThumbnailFactoryClass))]
    public interface MThumbnailFactory : IMThumbnailFactory
    {
    }
}
