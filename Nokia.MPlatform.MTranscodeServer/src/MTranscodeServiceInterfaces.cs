/*
 * Declares the pieces through which managed code receives transcode server events and drives its
 * queue: an event delegate and interface, a sink helper, the service interfaces, the coclass
 * interface and the event type enum. Each sink helper receives OnEvent calls and forwards each one
 * to the delegate it holds. The event provider routes subscriptions on the interface to its add
 * and remove methods. On finalization it unadvises every sink helper from the connection point by
 * the cookie that helper holds.
 */
namespace Nokia.MPlatform.MTranscodeServer
{
    using System;
    using System.Runtime.InteropServices;

    // The pieces of the MTranscodeServer type library that the interop lacks: the
    // event interface, delegate and sink helper, the service interfaces, the coclass interface
    // and the event type enum.

    [ComVisible(false)]
    public delegate void IMEventListener_OnEventEventHandler([In, MarshalAs(UnmanagedType.Struct)] object @event);

    [ComVisible(false)]
    public interface IMEventListener_Event
    {
        event IMEventListener_OnEventEventHandler OnEvent;
    }

    /// <summary>
    /// Stands between a connection point and one managed delegate; m_dwCookie is the value Finalize
    /// passes to Unadvise for this helper.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class IMEventListener_SinkHelper : Nokia.MPlatform.MEvent.IMEventListener
    {
        public IMEventListener_OnEventEventHandler m_OnEventDelegate;
        public int m_dwCookie;

        internal IMEventListener_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnEventDelegate = null;
        }

        public void OnEvent(object @event)
        {
            // A helper whose delegate is null drops the event instead of throwing a
            // NullReferenceException.
            if (this.m_OnEventDelegate != null)
                this.m_OnEventDelegate(@event);
        }
    }

    public interface IMTranscodeService
    {
        int Add(Nokia.MPlatform.MTranscoder.MTranscodeItem piTCItem, int nPriority);
        int AddFile(string strSrcURL, string strDestURL, int nPriority, uint nOutFormat, [Optional] object varMCProductCode);
        bool Remove(int nId);
        int GetCount();
        int GetState();
        string GetContent();
        int GetCurrent();
        object GetOutputFormatsForFile(string strMCProductCode, string strFilePath, out bool pbMustBeTranscoded);
        object GetOutputFormatInfo(string strMCProductCode, int eOutputFormat, int eFormatInfo);
        int GetNext();
    }

    public interface IMTranscodeServiceAdmin
    {
        void Init(string strProfileConfigFilename, string strQueueSaveFilename, [Optional] object nFlags);
        void Close(bool bSave);
        bool SaveQueue(string strFilename);
        bool LoadQueue(string strFilename, bool bAppend);
    }

    public interface IMTranscodeServiceCtrl
    {
        bool Pause();
        bool Continue();
        bool Abort();
    }

    public interface IMTranscodeInfo
    {
        object GetOutputFormatsForFile(string strMCProductCode, string strFilePath, out bool pbMustBeTranscoded);
        object GetOutputFormatInfo(string strMCProductCode, int eOutputFormat, int eFormatInfo);
        Nokia.MPlatform.MItems.MItem GetFileInfo(string strFilePath);
        bool IsDRM(string strFilePath);
        string GetMIME(string strFilePath);
        object GetOutputFormatsForItem(string strMCProductCode, Nokia.MPlatform.MItems.MItem piItem, out bool pbMustBeTranscoded);
    }

    /// <summary>
    /// Callers hold the service through this one name to reach queue calls, Pause, Continue and
    /// Abort, and OnEvent together.
    /// </summary>
    [Guid("7C2B9A41-3E5D-4F60-8A1B-2C3D4E5F6A71")]
    public interface MTranscodeService : IMTranscodeService, IMTranscodeServiceCtrl, IMEventListener_Event
    {
    }

    /// <summary>
    /// Event types in the transcode namespace's "Type". The NPTranscode names are the ones the
    /// sync library reads; ProcessCompleted ends a queue run, Warning is a finished job with a
    /// warning.
    /// </summary>
    public enum EMTranscodeServiceEvent
    {
        EMTranscodeServiceStarted = 1,
        EMTranscodeServiceCompleted = 2,
        EMTranscodeServiceError = 3,
        EMTranscodeServiceProgress = 4,
        EMTranscodeServicePaused = 5,
        EMTranscodeServiceContinued = 6,
        EMTranscodeServiceAborted = 7,
        NPTranscodeProcessCompleted = 8,
        NPTranscodeWarning = 9,
        /// <summary>
        /// These aliases share values with the earlier members, so NPTranscodeCancelled and
        /// EMTranscodeServiceAborted are both 7; a switch on this enum cannot list both names as
        /// separate cases, since that would be a duplicate case label.
        /// </summary>
        NPTranscodeStarted = EMTranscodeServiceStarted,
        NPTranscodeCompleted = EMTranscodeServiceCompleted,
        NPTranscodeError = EMTranscodeServiceError,
        NPTranscodeProgress = EMTranscodeServiceProgress,
        NPTranscodeCancelled = EMTranscodeServiceAborted,
    }

    internal sealed partial class IMEventListener_EventProvider
    {
        /// <summary>
        /// Explicit implementation, so += and -= on an IMEventListener_Event reference go through
        /// add_OnEvent and remove_OnEvent.
        /// </summary>
        event IMEventListener_OnEventEventHandler IMEventListener_Event.OnEvent
        {
            add { add_OnEvent(value); }
            remove { remove_OnEvent(value); }
        }

        private void Finalize()
        {
            // Runs only when a connection point and a helper list both exist; setting the list to
            // null afterwards makes a second run skip the loop.
            if (m_ConnectionPoint != null && m_aEventSinkHelpers != null)
            {
                foreach (IMEventListener_SinkHelper helper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                m_aEventSinkHelpers = null;
            }
        }
    }
}
