using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    ///  delegate type for Transfer Events
    /// </summary>
    /// <param name="dev">Transfer</param>
    public delegate void DeviceEventDelegate(INPTransfer dev);

    /// <summary>
    ///  delegate type for Transfer Removed Event
    /// </summary>
    /// <param name="trID">Removed Transfer ID</param>
    public delegate void DeviceRemovedEventDelegate(string trID);

    /// <summary>
    /// delegate type for Synchronization Events
    /// </summary>
    /// <param name="type">type of the event</param>
    /// <param name="npEventItem">event argument</param>
    /// <returns>event return value</returns>
    public delegate object NPSynchronizationDelegate(ENPSynchronizationEventType type, IMItem npEventItem);

    /// <summary>
    ///  Event delegate.
    /// </summary>
    /// <param name="objEvent">Event object.</param>
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void OnEventDelegate(object objEvent);
}
