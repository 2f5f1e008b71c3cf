namespace Nokia.NokiaPhotos.Utilities
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
    using Nokia.NokiaPhotos.Data;

    /// <summary>
    /// Interface for UI elements which are drag sources
    /// </summary>
    public interface INPDragSource
    {
        /// <summary>
        /// Get the DataObject corresponding to the parameter elem
        /// </summary>
        /// <param name="draggedUIElem">The UI element related to the DataObject</param>
        /// <param name="offset">The offset in pixels for the translation of the view to cursor</param>
        /// <returns>The requested data object containing data and formatting information</returns>
        DataObject GetDataObject(UIElement draggedUIElem, Point offset);

        /// <summary>
        /// This function is called when the drag & drop sequence ended
        /// </summary>
        /// <param name="draggedUIElem">The dragged UI element</param>
        /// <param name="finalEffects">The effect occured on the dragging</param>
        void EndDrag(UIElement draggedUIElem, DragDropEffects finalEffects);

        /// <summary>
        /// Gets or sets the source UI element.
        /// </summary>
        /// <value>The source ui.</value>
        UIElement SourceUI { get; set; }
        
        /// <summary>
        /// Gets the drag drop effects allowed for this instance.
        /// </summary>
        /// <value>The allowed drag drop effects.</value>
        DragDropEffects Effects { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is draggable.
        /// </summary>
        /// <value><c>true</c> if this instance is draggable; otherwise, <c>false</c>.</value>
        bool IsDraggable { get; set; }
    }

    /// <summary>
    /// Intrerface of UI elements which accepts external drops
    /// </summary>
    public interface INPDropTarget
    {
        /// <summary>
        /// Check if the data dropped are supported by the UI element
        /// </summary>
        /// <param name="data">The data comming from the drop</param>
        /// <returns>True if the data are supported, false otherwise</returns>
        bool IsValidDataObject(IDataObject data);

        /// <summary>
        /// Handle the drop action
        /// </summary>
        /// <param name="data">The dropped data</param>
        /// <param name="dropPoint">The point where the drop topk place local to the UIElement</param>
        void OnDropCompleted(IDataObject data, Point dropPoint);

        /// <summary>
        /// Get the actual visual feedback to display on drag
        /// </summary>
        /// <param name="data">The actual dragged data</param>
        /// <returns>The UIElement to display while drag</returns>
        UIElement GetVisualFeedback(IDataObject data);

        /// <summary>
        /// Gets the offset point to use when calculating the visual feedback offset
        /// </summary>
        /// <param name="data">The actual dragged data</param>
        /// <returns>The point to use as reference when calculating the new offset</returns>
        Point GetOffsetPoint(IDataObject data);

        /// <summary>
        /// Sets the UIElement
        /// </summary>
        UIElement TargetUI { get; set; }

        /// <summary>
        /// Notification from the framework we are getting inside the UIElement control
        /// </summary>
        /// <param name="data">The dragged data</param>
        void OnDragEnter(IDataObject data);
        
        /// <summary>
        /// Notification from the framework that we left the UIElement control
        /// </summary>
        void OnDragLeave();
    }
}
