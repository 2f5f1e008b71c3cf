namespace Nokia.NokiaPhotos.Utilities.Detailview
{
    using System;


    /// <summary>
    /// Defines an object provider interface.
    /// Object provider returns previous and next objects, and extracts end results
    /// from current and end points.
    /// </summary>
    internal interface INPDetailviewObjectProvider : IDisposable
    {
        NPObject CurrentItem { get;}

        /// <summary>
        /// Each move is paired with a Has check. Call HasNextItem or HasPreviousItem before moving.
        /// </summary>
        NPObject NextItem();
        NPObject PreviousItem();
        bool HasNextItem();
        bool HasPreviousItem();
        /// <summary>
        /// Adding and removing report through their bool result whether the set of items changed.
        /// </summary>
        bool AddItem(NPObject obj);
        bool RemoveItem(NPObject obj);
        void Clear();
    }
}
