namespace Nokia.NokiaPhotos.ContentTypes
{
    /// <summary>
    /// The types listed here are backwards compatible with LB content type capabilities
    /// </summary>
    public enum ELBCTCapability
    {
        /// <summary>
        /// Members get implicit values from 0 in declaration order. The summary ties them to LB
        /// capabilities, so add new members at the end and don't reorder existing ones.
        /// </summary>
        Print,
        Zoom,
        VariableSize,
        CanPost,
        CanEmail,
        ShowFullDescriptionInDetail,
        ShowReducedDescriptionInDetail,
        EditDescription,
        UserImport,
        CanRotate,
        CanCopy, 
        CanPlay, 
        CanPlayInTimeline, 
        CanPaste,
        CanEdit,
        CannotEditInPlace,
        ViewInSlideshow
    }
}
