/*
 * Lists the kinds of keyword, numbered from zero in declaration order.
 */
namespace Nokia.NokiaPhotos.NPSearchLib
{
    public enum ENPKeywordType
    {
        ItemContent,
        ContactContent,
        FileContent,
        Location,
        LocationTag,
        AutoLocationTag,
        Tag,
        CalendarData,
        Album,
        ImageContent,
        VideoContent,
        AudioContent,
        MessageContent,
        BlogContent,
        /// <summary>
        /// Not a kind itself: its value, 14, counts the members above it.
        /// </summary>
        ENPKeywordTypeCOUNT
    }
}
