/*
 * Declares one generation flag, DraftThumbnail, with value 1.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    public enum EMGenerateFlags
    {
        EMGenerateFlags_DraftThumbnail = 1
    }
}
