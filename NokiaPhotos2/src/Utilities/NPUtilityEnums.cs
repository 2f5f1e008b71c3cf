namespace Nokia.NokiaPhotos.Utilities
{
    /// <summary>
    /// Events raised by the content types
    /// </summary>
    public enum ELBContentTypeEvent
    {
        /// <summary>
        /// Values are explicit, so members can be reordered without changing their numbers.
        /// </summary>
        ContextMenuRequested = 0,
        PlaybackStopped = 1,
        LButtonUp = 2,
        PlaybackProgress = 3,
        PlaybackPaused = 4
    }

    /// <summary>
    /// Directions of a rotation
    /// </summary>
    public enum ENPRotateDirection
    {
        /// <summary>
        /// The default value 0 is Up.
        /// </summary>
        Up = 0,
        Down = 1,
        Left = 2,
        Right = 3
    }
}
