/*
 * Carries the progress of a file operation to event handlers: the operation kind, a status code,
 * and the transferred and total byte counts. All values are fixed at construction and exposed
 * read-only.
 */
using System;

namespace Nokia.ElneBex
{
    public class CONAFileOperationEventArgs : EventArgs
    {
        FSFunction _operation;
        long _status;
        long _transferredBytes;
        long _allBytes;

        public FSFunction Operation
        {
            get { return _operation; }
        }

        public long Status
        {
            get { return _status; }
        }

        public long TransferredBytes
        {
            get { return _transferredBytes; }
        }

        public long AllBytes
        {
            get { return _allBytes; }
        }

        /// <summary>
        /// The values are stored as given, without checking that transferredBytes does not exceed
        /// allBytes.
        /// </summary>
        public CONAFileOperationEventArgs(FSFunction operation, long status, long transferredBytes, long allBytes)
        {
            _operation = operation;
            _status = status;
            _transferredBytes = transferredBytes;
            _allBytes = allBytes;
        }
    }
}
