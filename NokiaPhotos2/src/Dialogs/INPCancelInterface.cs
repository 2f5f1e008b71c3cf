namespace Nokia.NokiaPhotos.Dialogs
{
    using System;

    /// <summary>
    /// Operations which affect to the possibility of cancel operation
    /// </summary>
    public interface INPCancelInterface
    {
        /// <summary>
        /// Cancel the operation
        /// </summary>
        void CancelOperation();
    }

    /// <summary>
    /// Delegate used to indicate if the name is valid for the post or not
    /// </summary>
    /// <param name="name">New name to be checked</param>
    /// <returns>True, if name is valid, false otherwise</returns>
    public delegate bool VerifyNameCallBack(string name);
}
