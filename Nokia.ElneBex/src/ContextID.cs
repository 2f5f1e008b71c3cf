/*
 * Integer identifiers for named contexts. None is 0, and the other members run without gaps from
 * 30 to 67, so each value is distinct. The type itself maps no identifier to text.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Nokia.ElneBex
{
    public enum ContextID
    {
        /// <summary>
        /// None, at 0, is the default value of an unassigned ContextID.
        /// </summary>
        None = 0,
        /// <summary>
        /// Values are explicit, so reordering members shifts no numbers. A new member needs a value
        /// that is not already taken, such as 68.
        /// </summary>
        TCHInitialize = 30,
        TCHGetJob = 31,
        TCHGetTCSizes = 32,
        TCHProgressTCCurrent = 33,
        TCHProgressXferCurrent = 34,
        TCHProgressElasedSinceFirstXferEvent = 35,
        TCHFireChangedEventSet = 36,
        TCHTranscodeSrv_OnEvent = 37,
        TCHmcTransfer_OnEvent = 38,
        TCHOnTransferProgress = 39,
        TCHOnTransferFinished = 40,
        TCHOnTransferItemSent = 41,
        TCHCONAFileSystem_TransferProgress = 42,
        TCHGetDataStorePath = 43,
        TCHCreateTransfer = 44,
        TCHCopierThread_DoWork = 45,
        TCHClearTempFiles = 46,
        TCHOnStartedTranscode = 47,
        TCHOnProgressTranscode = 48,
        TCHOnFinishedTranscode = 49,
        TCHCheckForTransferStart = 50,
        TCHIsDoneWithTranscoding = 51,
        TCHContainsSomethingToTranscode = 52,
        TCHIsRegistryControlledTargetFormatSet = 53,
        TCHStartTranscoding = 54,
        TCHXFerSupportsMime = 55,
        TCHIsSameNameWithGivenType = 56,
        TCHAddSideKickFiles = 57,
        TCHAnalyseFiles = 58,
        TCHTranscode_Worker = 59,
        TCHCancelAll = 60,
        TCHCancelThread_DoWork = 61,
        TCHPickTargetFormat = 62,
        TCHInitTranscodeService = 63,
        TCHTCSrvIsAlive = 64,
        TCHtimerTCSrvAlivePoll_Elapsed = 65,
        TCHStartTranscodeWatcher = 66,
        TCHStopTranscodeWatcher = 67
    }
}
