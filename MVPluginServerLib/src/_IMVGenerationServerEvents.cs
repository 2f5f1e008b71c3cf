/*
 * Receives the generation server's three callbacks. The sink helper forwards each one to its
 * delegate field when that field is set. The event provider maps the three managed events onto
 * their add_ and remove_ methods. Its Finalize method, under a lock on the provider, unadvises
 * every stored sink by cookie and releases the connection point.
 */
using System;
using System.Runtime.InteropServices;

namespace MVPluginServerLib
{
    /// <summary>The generation server's outgoing event interface, as its connection point calls it.</summary>
    public interface _IMVGenerationServerEvents
    {
        /// <summary>
        /// Reports progress as iProgress out of iTotal.
        /// </summary>
        void OnProgress(int iProgress, int iTotal);
        void OnComplete();
        /// <summary>
        /// pVal returns the answer to the shown message.
        /// </summary>
        void ShowMessageBox(string strMessage, int type, out int pVal);
    }

    /// <summary>
    /// ClassInterfaceType.None exposes only the implemented callback interface, with no generated
    /// class interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IMVGenerationServerEvents_SinkHelper : _IMVGenerationServerEvents
    {
        public _IMVGenerationServerEvents_OnProgressEventHandler m_OnProgressDelegate;
        public _IMVGenerationServerEvents_OnCompleteEventHandler m_OnCompleteDelegate;
        public _IMVGenerationServerEvents_ShowMessageBoxEventHandler m_ShowMessageBoxDelegate;
        /// <summary>
        /// Connection cookie, used by Unadvise in Finalize.
        /// </summary>
        public int m_dwCookie;

        public void OnProgress(int iProgress, int iTotal)
        {
            if (m_OnProgressDelegate != null)
                m_OnProgressDelegate(iProgress, iTotal);
        }

        public void OnComplete()
        {
            if (m_OnCompleteDelegate != null)
                m_OnCompleteDelegate();
        }

        public void ShowMessageBox(string strMessage, int type, out int pVal)
        {
            // An out parameter must be assigned on every path, so the answer is 0 without a
            // handler. A handler overwrites it.
            pVal = 0;
            if (m_ShowMessageBoxDelegate != null)
                m_ShowMessageBoxDelegate(strMessage, type, out pVal);
        }
    }

    internal sealed partial class _IMVGenerationServerEvents_EventProvider
    {
        event _IMVGenerationServerEvents_OnProgressEventHandler _IMVGenerationServerEvents_Event.OnProgress
        {
            add { add_OnProgress(value); }
            remove { remove_OnProgress(value); }
        }

        event _IMVGenerationServerEvents_OnCompleteEventHandler _IMVGenerationServerEvents_Event.OnComplete
        {
            add { add_OnComplete(value); }
            remove { remove_OnComplete(value); }
        }

        event _IMVGenerationServerEvents_ShowMessageBoxEventHandler _IMVGenerationServerEvents_Event.ShowMessageBox
        {
            add { add_ShowMessageBox(value); }
            remove { remove_ShowMessageBox(value); }
        }

        // Unadvises every sink still connected and releases the connection point (Dispose calls it).
        private void Finalize()
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                // Null after a previous run, so repeated calls do nothing.
                if (m_ConnectionPoint != null)
                {
                    foreach (_IMVGenerationServerEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
}
