/*
 * Transfer states, numbered implicitly from Normal (0) to Error (3).
 */
using System;


namespace Nokia.ElneBex
{
    public enum TransferState
    {
        Normal,
        Progress,
        Completed,
        Error
    }
}
