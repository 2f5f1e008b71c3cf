using System;
using System.Windows.Input;

namespace Nokia.NokiaPhotos.Utilities
{
    /// <summary>
    /// This class makes it easier to override the Cursor 
    /// </summary>
    public class NPOverrideCursor : IDisposable
    {
    
        private Cursor _oldOverrideCur;

        /// <summary>
        /// Constructor of NPOverrideCursor.
        /// </summary>
        public NPOverrideCursor() : this(null) { }

        /// <summary>
        /// Constructor of NPOverrideCursor.
        /// </summary>
        public NPOverrideCursor(Cursor cursor)
        {
            if (cursor == null)
            {
                cursor = Cursors.Wait;
            }
            // Saves the current override, which may be null, so that nested instances unwind in
            // order.
            _oldOverrideCur = Mouse.OverrideCursor;
            Mouse.OverrideCursor = cursor;
        }

        #region IDisposable Members

        /// <summary>
        /// Restores the saved cursor. Disposing out of nesting order leaves the wrong cursor
        /// showing.
        /// </summary>
        public void Dispose()
        {
            Mouse.OverrideCursor = _oldOverrideCur;
        }
        #endregion
    }
}
