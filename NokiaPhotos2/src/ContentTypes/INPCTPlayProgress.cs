namespace Nokia.NokiaPhotos.ContentTypes
{
    using System;

    /// <summary>
    /// Progress changes due to playback
    /// </summary>
    /// <param name="sender">The sender of the event</param>
    /// <param name="e">Play progress event args</param>
    public delegate void PlayProgressEventHandler(object sender, PlayProgressEventArgs e);

    /// <summary>
    /// An interface for the content types,
    /// which wish to inform the play progress to the client
    /// </summary>
    public interface INPCTPlayProgress
    {
        /// <summary>
        /// Occurs when the playback state is changed
        /// </summary>
        event PlayProgressEventHandler PlayProgressChanged;
    }
}
