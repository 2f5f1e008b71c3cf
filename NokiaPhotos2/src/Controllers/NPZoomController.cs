namespace Nokia.NokiaPhotos.Controllers
{
    using System.Windows.Controls;

    /// <summary>
    /// An interface for the content types,
    /// which wish to inform the zoom value to the client
    /// </summary>
    public interface INPZoomSlider
    {
        /// <summary>
        /// Occurs when the zoom has changed in the slider
        /// </summary>
        event ZoomSliderEventHandler ZoomSliderChanged;
    }

    /// <summary>
    /// Updated zoom value
    /// </summary>
    /// <param name="sender">The sender of the event</param>
    /// <param name="e">args we pass. Zoom value</param>
    public delegate void ZoomSliderEventHandler(object sender, ZoomSliderEventArgs e);
}
