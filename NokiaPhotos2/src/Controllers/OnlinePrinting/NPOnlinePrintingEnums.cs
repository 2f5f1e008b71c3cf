namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    /// <summary>
    /// Payment types of a print order
    /// </summary>
    public enum ENPTenderType
    {
        /// <summary>
        /// Numbering starts at 1, so default(ENPTenderType), which is 0, is not a named member.
        /// </summary>
        None = 1,
        Invoice = 2,
        CreditCard = 3,
        Pickup = 4
    }

    /// <summary>
    /// Problems which can occur while talking to the printing service
    /// </summary>
    public enum Problem
    {
        None = 0,
        NoConnection = 1,
        ServerNotResponding = 2,
        Cancelled = 3
    }
}
