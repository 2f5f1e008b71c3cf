/*
 * Holds the outcome of one synchronization run. It keeps an overall status and item collections
 * for each direction, split into added, updated, deleted, failed and ignored items. It also keeps
 * the latest connectivity and sync error codes and messages. ToString renders all of this as
 * newline-separated "name = value" lines.
 */
using System;
using System.Text;
using Nokia.MPlatform.MSynchronizationService;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    public class NPSynchronizationResult
    {
        public ENPSynchronizationStatus status;
        /// <summary>
        /// Any of these collections may be left null, because ToString checks for null before
        /// reading Count.
        /// </summary>
        public IMEnum AddedToMC;
        public IMEnum AddedToPC;
        public IMEnum FailedToPC;
        public IMEnum FailedToMC;
        public IMEnum UpdatedToPC;
        public IMEnum UpdatedToMC;
        public IMEnum DeletedFromPC;
        public IMEnum DeletedFromMC;
        public IMEnum IgnoredFromPC;
        public IMEnum IgnoredFromMC;

        /// <summary>
        /// ToString always prints both error codes, even when they are zero, but prints the
        /// messages only when they are non-null and non-empty.
        /// </summary>
        public Int32 latestConnAPIErrorCode;
        public String latestConAPIErrorMsg;
        public Int32 latestSyncErrorCode;
        public String latestSyncErrorMsg;

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            // Status is always the first line, and every line ends with "\n" rather than
            // Environment.NewLine.
            str.AppendFormat("status = {0}\n", status);

            // A collection line appears only when the collection is non-null and has at least one
            // entry. For example, a run with two items added to PC and every other collection null
            // or empty prints only "AddedToPC.Count = 2" among the collection lines.
            if (AddedToMC != null && AddedToMC.Count > 0) str.AppendFormat("AddedToMC.Count = {0}\n", AddedToMC.Count);
            if (AddedToPC != null && AddedToPC.Count > 0) str.AppendFormat("AddedToPC.Count = {0}\n", AddedToPC.Count);
            if (FailedToPC != null && FailedToPC.Count > 0) str.AppendFormat("FailedToPC.Count = {0}\n", FailedToPC.Count);
            if (FailedToMC != null && FailedToMC.Count > 0) str.AppendFormat("FailedToMC.Count = {0}\n", FailedToMC.Count);
            if (UpdatedToPC != null && UpdatedToPC.Count > 0) str.AppendFormat("UpdatedToPC.Count = {0}\n", UpdatedToPC.Count);
            if (UpdatedToMC != null && UpdatedToMC.Count > 0) str.AppendFormat("UpdatedToMC.Count = {0}\n", UpdatedToMC.Count);
            if (DeletedFromPC != null && DeletedFromPC.Count > 0) str.AppendFormat("DeletedFromPC.Count = {0}\n", DeletedFromPC.Count);
            if (DeletedFromMC != null && DeletedFromMC.Count > 0) str.AppendFormat("DeletedFromMC.Count = {0}\n", DeletedFromMC.Count);
            if (IgnoredFromPC != null && IgnoredFromPC.Count > 0) str.AppendFormat("IgnoredFromPC.Count = {0}\n", IgnoredFromPC.Count);
            if (IgnoredFromMC != null && IgnoredFromMC.Count > 0) str.AppendFormat("IgnoredFromMC.Count = {0}\n", IgnoredFromMC.Count);

            str.AppendFormat("latestConnAPIErrorCode = {0}\n", latestConnAPIErrorCode);
            if (latestConAPIErrorMsg != null && latestConAPIErrorMsg.Length > 0) str.AppendFormat("latestConAPIErrorMsg = {0}\n", latestConAPIErrorMsg);

            str.AppendFormat("latestSyncErrorCode = {0}\n", latestSyncErrorCode);
            if (latestSyncErrorMsg != null && latestSyncErrorMsg.Length > 0) str.AppendFormat("latestSyncErrorMsg = {0}\n", latestSyncErrorMsg);

            return str.ToString();
        }
    }
}
