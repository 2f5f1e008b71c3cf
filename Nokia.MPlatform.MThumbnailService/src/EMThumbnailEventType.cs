/*
 * Event kinds 1 to 3; MThumbnailServiceClass writes one of them into each event's Type property
 * before raising OnEvent.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    public enum EMThumbnailEventType
    {
        EMThumbnailEventType_ThumnbailGenerated = 1,
        EMThumbnailEventType_ThumnbailDeleted = 2,
        EMThumbnailEventType_ThumnbailUpdated = 3
    }
}
