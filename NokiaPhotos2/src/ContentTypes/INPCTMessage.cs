namespace Nokia.NokiaPhotos.ContentTypes
{
    /// <summary>
    /// Types of messages supported
    /// Extends type ELBMessageType to add new message types
    /// </summary>
    public enum ENPCTMessageType
    {
        // New message types
        eMessageTypeSaveConfirmation
    }

    /// <summary>
    /// a new interface which the Nokia Photos content type can implement
    /// to show its own content type specific messages.
    /// The division between new and old is done differently, 
    /// because lifeblog is still using old method which did not
    /// allow to add new message types to it.
    /// The client can do message new handling when
    /// it detects that the content type implements this interface,
    /// otherwise it calls the old method.
    /// </summary>
    public interface INPCTMessage
    {
        /// <summary>
        /// Gets the message for requested type.
        /// </summary>
        /// <param name="type"> The type of message requested</param>
        /// <returns>message, if message type not supported null</returns>
        string GetMessage(ENPCTMessageType type);
    }
}
