/*
 * Owns a native Listener in unmanaged memory, built in the constructor with the same
 * free-on-failure pattern as the other wrappers. Finder's begin_ methods take its raw pointer
 * through the listener property. done and num_results read that native state directly, and Clear
 * calls its reset.
 */
using System;
using System.Runtime.InteropServices;

namespace MapWrapper
{
    public partial class FinderListener : IDisposable
    {
        private unsafe Listener* m_listener;

        public unsafe FinderListener()
        {
            var p = (Listener*)Marshal.AllocHGlobal(sizeof(Listener));
            try
            {
                *p = new Listener();
            }
            catch
            {
                Marshal.FreeHGlobal((IntPtr)p);
                throw;
            }
            m_listener = p;
        }


        public unsafe void Clear()
        {
            m_listener->reset();
        }

        public unsafe bool done()
        {
            return m_listener->done;
        }

        public unsafe int num_results
        {
            get
            {
                return m_listener->num_results;
            }
        }

        /// <summary>
        /// Returns the owned pointer itself; ownership stays with this wrapper.
        /// </summary>
        public unsafe Listener* listener
        {
            get
            {
                return m_listener;
            }
        }

        #region IDispose

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを Dispose(bool disposing) に記述します。
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
