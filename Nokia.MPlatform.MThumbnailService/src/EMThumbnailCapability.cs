/*
 * Numbered capability codes; QueryCapability takes such a code as a plain int.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    public enum EMThumbnailCapability
    {
        EMThumbnailCapability_DraftThumbnail = 1,
        EMThumbnailCapability_RequiredProperties = 2
    }
}
